// Stand-in for Wavelib, a library of the program's maker that can't be had: a wave file with its
// format and data chunks, read and written through NAudio.Core.
using NAudio.Wave;

namespace Wavelib
{
	public class bwWaveFile
	{
		public bwWaveFile(string path)
		{
			using(WaveFileReader reader = new WaveFileReader(path))
			{
				Format = new bwFormatChunk(reader.WaveFormat);
				byte[] data = new byte[reader.Length];
				reader.ReadExactly(data);
				Data = new bwDataChunk(data, (uint)data.Length);
			}
		}

		public bwFormatChunk Format { get; }

		public bwDataChunk Data { get; set; }

		public void Save(string path)
		{
			using(WaveFileWriter writer = new WaveFileWriter(path, Format.WaveFormat))
			{
				writer.Write(Data.RawData, 0, Data.RawData.Length);
			}
		}
	}

	public class bwFormatChunk
	{
		public bwFormatChunk(WaveFormat waveFormat)
		{
			WaveFormat = waveFormat;
		}

		public WaveFormat WaveFormat { get; }

		public uint SampleRate => (uint)WaveFormat.SampleRate;

		public uint SignificantBitsPerSample => (uint)WaveFormat.BitsPerSample;
	}

	public class bwDataChunk
	{
		public bwDataChunk(byte[] data, uint length)
		{
			RawData = data[..(int)length];
		}

		public byte[] RawData { get; }
	}
}
