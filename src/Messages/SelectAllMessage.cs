/*
 * Empty marker message: only its type carries meaning when it is published.
 */
namespace MainApp.Messages
{
    class SelectAllMessage
    {
    }
}
