/*
 * Pairs an image stream with an optional file path, which may be null.
 */
using System.IO;
using Xamarin.Forms;

namespace NorveNex.Models
{
	public class ImageInfo
	{
		public Stream Stream { get; set; }

		public string Path { get; set; }

		public ImageInfo(Stream stream, string path = null)
		{
			this.Stream = stream;
			this.Path = path;
		}
	}
}
