using System;
using System.IO;
using System.IO.Compression;

namespace symenia.Mobile.EvviDor.FeedCore.RSS
{
	/// <summary>
	/// Decompressing readers for gzip and deflate HTTP responses.
	/// </summary>
	internal static class StreamCompressPlugin
	{
		public static bool IsAvailable
		{
			get { return true; }
		}

		public static Stream CreateGZipInputStream(Stream input)
		{
			return new GZipStream(input, CompressionMode.Decompress);
		}

		/// <summary>
		/// HTTP "deflate" is the zlib format: its 2 byte header is read past, the rest inflated.
		/// </summary>
		public static Stream CreateInflaterInputStream(Stream input)
		{
			input.ReadByte();
			input.ReadByte();
			return new DeflateStream(input, CompressionMode.Decompress);
		}
	}
}
