/*
 * Mirrors the Windows DISK_GEOMETRY structure, field for field; a drive's byte size is Cylinders ×
 * TracksPerCylinder × SectorsPerTrack × BytesPerSector.
 */
namespace MainApp.Native
{
    internal struct DISK_GEOMETRY
    {
        internal long Cylinders;
        internal int MediaType;
        internal int TracksPerCylinder;
        internal int SectorsPerTrack;
        internal int BytesPerSector;
    }
}
