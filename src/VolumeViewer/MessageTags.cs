/*
 * Names the integer Tag of every Message and ImportMessage case, so code can switch on a number
 * instead of testing case types. The values run from 0 with no gaps: 32 for Message and 10 for
 * ImportMessage. Each must equal the Tag the matching case carries, so adding, removing or
 * reordering a case means renumbering here.
 */
namespace VolumeViewer
{
    public partial class Message
    {
        /// <summary>The case tags of Message, as update switches on them.</summary>
        public static class Tags
        {
            /// <summary>
            /// Tag 0 is the case that wraps an ImportMessage, which the import dialog's Close
            /// button builds with NewImportMessage.
            /// </summary>
            public const int ImportMessage = 0;
            public const int ToggleMode = 1;
            public const int SetThreshold = 2;
            /// <summary>
            /// Tag 3 is the fieldless case that the import dialog's Open button sends.
            /// </summary>
            public const int ActivateImportedFile = 3;
            public const int IsoDone = 4;
            public const int SetDataset = 5;
            public const int SetTransfer = 6;
            public const int SetEyeSeparation = 7;
            public const int SetCameraSpeed = 8;
            public const int SetSubsampling = 9;
            public const int CameraMessage = 10;
            public const int SetCursor = 11;
            public const int SetSecondHit = 12;
            public const int SetCenter = 13;
            public const int OpenFile = 14;
            public const int LocateStore = 15;
            public const int LoadFile = 16;
            public const int AddAnnotation = 17;
            public const int SelectAnnotation = 18;
            public const int DeleteAnnotation = 19;
            public const int CancelMeasurement = 20;
            public const int SetInteraction = 21;
            public const int ResetTransferFunction = 22;
            public const int SetTransferFunction = 23;
            public const int SetClipping = 24;
            public const int SetClipdistance = 25;
            public const int Save = 26;
            public const int SaveCti = 27;
            public const int SaveAsCti = 28;
            public const int UpdateState = 29;
            public const int ToggleBellaRelEnabled = 30;
            public const int Nop = 31;
        }
    }

    public partial class ImportMessage
    {
        /// <summary>The case tags of ImportMessage.</summary>
        public static class Tags
        {
            public const int OpenDirectory = 0;
            public const int OpenFile = 1;
            public const int SetOutputFile = 2;
            public const int Progress = 3;
            public const int StartImport = 4;
            public const int Finished = 5;
            /// <summary>
            /// Reset, tag 6, is what the import dialog's Close button sends inside an
            /// ImportMessage.
            /// </summary>
            public const int Reset = 6;
            public const int SetSizeX = 7;
            public const int SetSizeY = 8;
            public const int SetSizeZ = 9;
        }
    }
}
