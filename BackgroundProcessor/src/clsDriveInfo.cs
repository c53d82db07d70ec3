/*
 * Finds the drive that holds a folder and copies its total size, total free space and the free
 * space available to the current user into the public fields. Path.GetFullPath resolves a relative
 * folder first, so "Data" under D:\Work maps to D:\. On failure Init returns false and the fields
 * keep their earlier values.
 */
using System;
using System.IO;

namespace BackgroundProcessor
{
    // size and free space of the drive that holds a folder
    public class clsDriveInfo
    {
        public const string ClassName = "clsDriveInfo";

        public long totalNumOfBytes = 0;
        public long totalNumOfFreeBytes = 0;
        public long freeBytesAvail = 0;

        public bool Init(string Folder)
        {
            try
            {
                DriveInfo objDrive = new DriveInfo(Path.GetPathRoot(Path.GetFullPath(Folder)));
                totalNumOfBytes = objDrive.TotalSize;
                totalNumOfFreeBytes = objDrive.TotalFreeSpace;
                freeBytesAvail = objDrive.AvailableFreeSpace;
                return true;
            }
            catch (Exception ex)
            {
                clsLog.LogUnhandled(ex, "clsDriveInfo - Init - " + Folder);
            }
            return false;
        }
    }
}
