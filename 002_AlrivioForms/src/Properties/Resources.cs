using System;
using System.IO;

namespace Alrivio.Forms.Properties
{
	/// <summary>
	/// The resources reached as Properties.Resources. The only one is PopSound, the short sound
	/// played when changes are committed, which is made here in code rather than stored.
	/// </summary>
	internal static class Resources
	{
		private const int SAMPLERATE = 8000;
		private const int SAMPLECOUNT = 400;	// 50 ms

		/// <summary>
		/// A fresh stream on each call, holding a WAV file (PCM, 8-bit mono, 8000 Hz): a 600 Hz
		/// tone that dies away within 50 ms.
		/// </summary>
		internal static Stream PopSound
		{
			get
			{
				MemoryStream ms = new MemoryStream();
				BinaryWriter w = new BinaryWriter(ms);
				w.Write(new char[] { 'R', 'I', 'F', 'F' });
				w.Write(36 + SAMPLECOUNT);
				w.Write(new char[] { 'W', 'A', 'V', 'E', 'f', 'm', 't', ' ' });
				w.Write(16);					// format chunk size
				w.Write((short)1);				// PCM
				w.Write((short)1);				// mono
				w.Write(SAMPLERATE);
				w.Write(SAMPLERATE);			// bytes per second
				w.Write((short)1);				// bytes per sample
				w.Write((short)8);				// bits per sample
				w.Write(new char[] { 'd', 'a', 't', 'a' });
				w.Write(SAMPLECOUNT);
				for (int i = 0; i < SAMPLECOUNT; i++)
				{
					double fade = 1.0 - (double)i / SAMPLECOUNT;
					double sample = Math.Sin(2 * Math.PI * 600 * i / SAMPLERATE) * fade * fade;
					w.Write((byte)(128 + 100 * sample));
				}
				w.Flush();
				ms.Position = 0;
				return ms;
			}
		}
	}
}
