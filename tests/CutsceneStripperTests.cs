/*
 * Runs CutsceneStripper end to end: each test writes the association and timing files named by the
 * stripper's private fields, writes a generated 16-bit mono wave, runs Execute and reads the
 * output wave back. Expected bytes are slices of the input, counted in 3200-byte frames.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using NAudio.Wave;
using Wavelib;
using Xunit;

namespace audCutsceneStripper.Tests
{
	// All tests share the two pipeline files in the working directory, so they stay in one class.
	public class CutsceneStripperTests
	{
		// 16-bit mono 48 kHz: 1600 samples, 3200 bytes, a frame.
		private static byte[] WriteWave(string path, int byteCount)
		{
			// Adding the 256-byte block index to i * 7 makes each block differ, so a slice taken
			// at a wrong offset fails the comparison.
			byte[] data = Enumerable.Range(0, byteCount).Select(i => (byte)(i * 7 + i / 256)).ToArray();
			using(WaveFileWriter writer = new WaveFileWriter(path, new WaveFormat(48000, 16, 1)))
			{
				writer.Write(data, 0, data.Length);
			}
			return data;
		}

		private static string PipelineFile(string field)
		{
			FieldInfo info = typeof(CutsceneStripper).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
			// The stripper is built with no arguments only to read the field; Execute is not
			// called on it.
			return (string)info.GetValue(new CutsceneStripper(new string[0]));
		}

		private static byte[] Strip(string waveName, int byteCount, string assoc, string timing, out byte[] input)
		{
			File.WriteAllText(PipelineFile("ASSOC_FILE"), assoc);
			File.WriteAllText(PipelineFile("TIMING_FILE"), timing);
			input = WriteWave(waveName, byteCount);
			string output = "out_" + waveName;
			new CutsceneStripper(new[] { waveName, output }).Execute();
			return new bwWaveFile(output).Data.RawData;
		}

		[Fact]
		public void AutoEditKeepsOnlyTheTimedRanges()
		{
			byte[] output = Strip("scene1_AUTO_EDIT.wav", 19200, "cut\tscene1_AUTO_EDIT.wav\n", "other,0,2\ncut,0,1,3,5\n", out byte[] input);
			// Frames 0 to 1 give bytes 0 to 3200 and frames 3 to 5 give 9600 to 16000; the "other"
			// line is skipped.
			Assert.Equal(input[0..3200].Concat(input[9600..16000]), output);

			// A malformed line fails the step instead of leaving the wave uncut.
			Assert.Throws<Exception>(() => Strip("scene1_AUTO_EDIT.wav", 19200, "cut\tscene1_AUTO_EDIT.wav\n", "other,0\ncut,0,1,3,5\n", out _));
		}

		[Fact]
		public void TrimmedLosesTheBytesBeforeTheFirstTiming()
		{
			byte[] output = Strip("scene2_TRIMMED.wav", 19200, "cut\tscene2_TRIMMED.wav\n", "cut,1,4\n", out byte[] input);
			// Starting at frame 1 drops the first 3200 bytes, and the end frame 4 does not shorten
			// the rest.
			Assert.Equal(input[3200..], output);

			Assert.Throws<FormatException>(() => Strip("scene2_TRIMMED.wav", 19200, "cut\tscene2_TRIMMED.wav\n", "cut,1,x\n", out _));
		}

		[Fact]
		public void WaveWithNoAssociationIsUnchanged()
		{
			byte[] output = Strip("scene3_AUTO_EDIT.wav", 6400, "cut\tother.wav\n", "cut,0,1\n", out byte[] input);
			Assert.Equal(input, output);
		}

		[Fact]
		public void BadAssociationLineAndEmptyDataThrow()
		{
			// A space separates the fields where a tab is expected; the second call gives the wave
			// no data bytes.
			Assert.Throws<Exception>(() => Strip("scene4_AUTO_EDIT.wav", 6400, "cut scene4_AUTO_EDIT.wav\n", "cut,0,1\n", out _));

			Assert.Throws<Exception>(() => Strip("scene5_TRIMMED.wav", 0, "cut\tscene5_TRIMMED.wav\n", "cut,1,2\n", out _));
		}
	}
}
