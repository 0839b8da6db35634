using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace symenia.Mobile.EvviDor.FeedCore.ID3v2 {
    /// <summary>
    /// Represent an ID3v2 Chunk
    /// </summary>
    public class ID3Info {

        /// <summary>
        /// Flags Specified in the ID3v2 Header - for complete info see the ID3v2 data sheet
        /// </summary>
        [Flags]
        public enum ID3v2Flags {
            Unsynchronisation = 0x80,
            ExtendedHeader = 0x40,
            Expremential = 0x20
        }

        /// <summary>
        /// The available Text encodings
        /// </summary>
        public enum TextEncodings {
            Ascii,
            UTF_16,
            UTF_16BE,
            UTF8
        }

        /// <summary>
        /// The Default Encoding for Frames
        /// </summary>
        static bool _AutoTextEncoding = true;
        static TextEncodings _DefaultUnicodeEncoding = TextEncodings.UTF_16;

        /// <summary>
        /// Frame Flags
        /// </summary>
        [Flags]
        public enum FrameFlags {
            TagAlterPreservation = 0x8000,
            FileAlterPreservation = 0x4000,
            ReadOnly = 0x2000,
            Compression = 0x0080,
            Encryption = 0x0040,
            GroupingIdentity = 0x0020
        }

        private string _FilePath;
        private ID3v2Flags _Flags;
        private int _ID3BlockSize;
        private bool _HaveTag = false;
        private Version _ver;
        private Exception m_LastError;
        private FileStreamEx _ID3File;

        readonly Dictionary<string, TextOnlyFrame> _TextFrames = new Dictionary<string, TextOnlyFrame>();

        public ID3Info(string FilePath) {
            _FilePath = FilePath;
            Load();
        }

        /// <summary>
        /// Gets the File Path
        /// </summary>
        public string FilePath {
            get {
                return _FilePath;
            }
        }

        /// <summary>
        /// Gets the File name
        /// </summary>
        public string FileName {
            get {
                return Path.GetFileName(_FilePath);
            }
        }


        /// <summary>
        /// Gets and Sets the ID3v2 Flags
        /// </summary>
        public ID3v2Flags Flags {
            get {
                return _Flags;
            }
            set {
                _Flags = value;
            }
        }

        /// <summary>
        /// Gets the ID3Version
        /// </summary>
        public Version VersionInfo {
            get {
                return _ver;
            }
        }

        /// <summary>
        /// gets if we have a valid tag in this file
        /// </summary>
        public bool HaveTag {
            get {
                return _HaveTag;
            }
        }

        /// <summary>
        /// The Global Defualt Text encoding
        /// </summary>
        public static TextEncodings DefaultUnicodeEncoding {
            get {
                return _DefaultUnicodeEncoding;
            }
            set {
                if (value > TextEncodings.UTF8 || value < TextEncodings.UTF_16)
                    throw new ArgumentOutOfRangeException("Default unicode must be one of (UTF_16, UTF_16BE, UTF_8)");
                else
                    _DefaultUnicodeEncoding = value;
            }
        }

        /// <summary>
        /// If true we autoamticaly determain encodings
        /// </summary>
        public static bool AutoTextEncoding {
            get {
                return _AutoTextEncoding;
            }
            set {
                _AutoTextEncoding = value;
            }
        }

        /// <summary>
        /// Gets the tag title
        /// </summary>
        public string TagTitle {
            get {
                if (_TextFrames.ContainsKey("TIT2"))
                    return _TextFrames["TIT2"].Text;
                else
                    return null;
            }
        }

        /// <summary>
        /// Returns if there are any errors in the file
        /// </summary>
        Exception LastError {
            get {
                return m_LastError;
            }
            set {
                m_LastError = value;
            }
        }
        /// <summary>
        /// Loads the ID3v2 title
        /// </summary>
        public void Load() {
            try {
                _ID3File = new FileStreamEx(_FilePath, FileMode.Open);

                if (!_ID3File.HaveID3v2()) {
                    _HaveTag = false;
                    _ID3File.Close();
                    return;
                }

                _HaveTag = true;

                _ver = _ID3File.ReadVersion();
                _Flags = (ID3v2Flags)_ID3File.ReadByte();
                _ID3BlockSize = _ID3File.ReadSize();

                if ((_Flags & ID3v2Flags.Unsynchronisation) == ID3v2Flags.Unsynchronisation)
                    _ID3File.SwitchToResyncronizedStream(_ID3BlockSize);

                ReadFrames();
            }
            catch (Exception x) { LastError = x; }
            finally {
                if (_ID3File != null)
                    _ID3File.Close();
            }
        }
        /// <summary>
        /// Reads the ID3v2Frames
        /// </summary>
        void ReadFrames() {
            int IdSize = VersionInfo.Minor == 2 ? 3 : 4;

            long bytesLeft = _ID3BlockSize;
            while (bytesLeft > 10) {
                //Skip padding
                byte padding = _ID3File.ReadByte();

                if (padding == 0) { //Skip padding
                    bytesLeft--;
                    continue;
                }
                else {
                    _ID3File.Seek(-1, SeekOrigin.Current);
                }

                //Force 4 char for v2.2
                string FrameID = _ID3File.ReadText(IdSize, TextEncodings.Ascii);

                if (IdSize == 3)
                    FrameID = FramesInfo.Get4CharID(FrameID);

                int FrameSize = Convert.ToInt32(_ID3File.ReadUInt(IdSize));
                // V2.2 dont have flags
                FrameFlags frameFlags;
                if (IdSize == 4)
                    frameFlags = (FrameFlags)_ID3File.ReadUInt(2);
                else
                    frameFlags = 0;
                //Bad data check
                if (FrameSize > (1 << 28)) //bigger than 256Mb
                    throw new ApplicationException("This file contain frame that have more than 256MB data");


                bool success = false;

                if (IsAddable(FrameID)) {
                    success = AddFrame(_ID3File, FrameID, FrameSize, frameFlags);
                }

                //did not create a frame to store info, so we should just skip it
                if (!success) {
                    _ID3File.Seek(FrameSize, SeekOrigin.Current);
                }
                //if we have got a field we are done
                else
                    break;

                //down the frame header (10 bytes, 6 in v2.2) + frame length
                bytesLeft -= FrameSize + (IdSize == 3 ? 6 : 10);
            }
        }

        private bool IsAddable(String id) {
            return id == "TIT2";
        }

        /// <summary>
        /// Add a frame to the frame collection and read it in
        /// </summary>
        /// <param name="Data"></param>
        /// <param name="FrameID"></param>
        /// <param name="Length"></param>
        /// <param name="frameFlags"></param>
        /// <returns></returns>
        bool AddFrame(FileStreamEx Data, string FrameID, int Length, FrameFlags frameFlags) {
            int ftype = FramesInfo.IsTextFrame(FrameID, _ver.Minor);

            switch (ftype) {
                case 1:
                    TextFrame TFrame = new TextFrame(FrameID, frameFlags, Data, Length);
                    if (TFrame.IsReadableFrame) {
                        _TextFrames.Add(TFrame.FrameID, TFrame);
                        return true;
                    }
                    else
                        return false;
            }

            return false;
        }
    }
}
