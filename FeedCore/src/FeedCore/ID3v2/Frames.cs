using System;
using System.Collections.Generic;
using System.Text;

namespace symenia.Mobile.EvviDor.FeedCore.ID3v2 {
    /// <summary>
    /// A frame that holds a text.
    /// </summary>
    public class TextOnlyFrame {
        protected string _FrameID;
        protected string _Text;

        public string FrameID {
            get { return _FrameID; }
        }

        public string Text {
            get { return _Text; }
        }
    }

    /// <summary>
    /// A text frame (T...) read from the tag: an encoding byte, then the text.
    /// </summary>
    public class TextFrame : TextOnlyFrame {
        private readonly bool _IsReadable;

        /// <summary>
        /// Reads the frame's Length bytes; a compressed or encrypted frame is left unread and is
        /// not readable.
        /// </summary>
        public TextFrame(string FrameID, ID3Info.FrameFlags Flags, FileStreamEx Data, int Length) {
            _FrameID = FrameID;
            if ((Flags & (ID3Info.FrameFlags.Compression | ID3Info.FrameFlags.Encryption)) != 0 || Length < 1)
                return;

            ID3Info.TextEncodings encoding = (ID3Info.TextEncodings)Data.ReadByte();
            if (encoding > ID3Info.TextEncodings.UTF8)
                encoding = ID3Info.TextEncodings.Ascii;
            _Text = Data.ReadText(Length - 1, encoding);
            _IsReadable = !String.IsNullOrEmpty(_Text);
        }

        public bool IsReadableFrame {
            get { return _IsReadable; }
        }
    }

    /// <summary>
    /// Facts about frame IDs.
    /// </summary>
    public static class FramesInfo {
        static readonly Dictionary<string, string> _V22Ids = new Dictionary<string, string>();

        static FramesInfo() {
            _V22Ids["TT2"] = "TIT2";
            _V22Ids["TP1"] = "TPE1";
            _V22Ids["TAL"] = "TALB";
        }

        /// <summary>
        /// The ID3v2.3 ID of an ID3v2.2 (3 char) frame ID; unknown IDs are returned as they are.
        /// </summary>
        public static string Get4CharID(string id3) {
            string id4;
            return _V22Ids.TryGetValue(id3, out id4) ? id4 : id3;
        }

        /// <summary>
        /// 1 for a text frame (T..., except the user defined TXXX), else 0.
        /// </summary>
        public static int IsTextFrame(string frameID, int minorVersion) {
            return frameID.Length == 4 && frameID[0] == 'T' && frameID != "TXXX" ? 1 : 0;
        }
    }
}
