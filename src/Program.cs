/*
 * Cuts frame ranges out of cutscene audio by rewriting the wave's raw data bytes. Main builds a
 * CutsceneStripper from the command-line arguments and calls Execute, which comes from the base
 * class; Run overrides a base-class member. Run matches the source asset name to a cutscene name
 * through a tab-separated association file. It then reads that cutscene's frame numbers from a
 * comma-separated timing file and replaces WaveFile.Data with only the kept bytes. Frames become
 * byte offsets at a fixed 30 frames per second, and any exception reaching Main is printed and
 * sets exit code -1.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Wavelib;
using audAssetBuilderCommon;

namespace audCutsceneStripper
{
	class Program
	{
		static void Main(string[] args)
		{
			try
			{
				CutsceneStripper building = new CutsceneStripper(args);
				building.Execute();
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.ToString());
				Environment.ExitCode = -1;
			}
		}
	}

	public class CutsceneStripper : WaveBuildBase
	{
		private readonly String ASSOC_FILE = @"X:\gta5\tools\bin\audio\pipeline\CutsceneCameraWaveAssoc.txt";
		private readonly String TIMING_FILE = @"X:\gta5\tools\bin\audio\pipeline\CutsceneTrimTimings.txt";

		public CutsceneStripper(string[] args)
			: base(args)
		{

		}

		/// <summary>
		/// Returns the first field of the first line whose second field is a substring of waveName,
		/// or an empty string when no line matches. A line without exactly two tab-separated fields
		/// throws, but only if it is read before a match is found.
		/// </summary>
		private string GetCameraFileNameFromSourceAssetName(string waveName)
		{
			string line = null;
			string[] items;

			string returnVal = "";

			// Lines are _cutscene_name_ <tab> _wave_source_file_name_

			try
			{
				using(StreamReader file = new StreamReader(ASSOC_FILE))
				{
					while((line = file.ReadLine()) != null)
					{
						items = line.Split('\t');
						if(items.Length != 2)
						{
							throw new Exception("Badly formatted wav->cutxml association file.");
						}

						if(waveName.Contains(items[1]))
						{
							Console.WriteLine("Got " + items[0] + " for " + waveName);
							returnVal = items[0];
							break;
						}
					}
				}
			}
			catch(Exception e)
			{
				// Read or format errors are logged and fail the step.
				Console.WriteLine(e.Message);
				throw;
			}

			return returnVal;
		}

		/// <summary>
		/// Every line is format-checked, including lines for other cutscenes. Numbers on each line
		/// whose name equals CameraFileName are appended in order, so repeated lines concatenate.
		/// No match gives an empty list.
		/// </summary>
		private List<int> GetTimesListFromCameraFileName(string CameraFileName)
		{
			string line;
			string[] items;

			// List will contain timing for cutscene
			var returnVal = new List<int>();

			try
			{
				using(StreamReader file = new StreamReader(TIMING_FILE))
				{
					while((line = file.ReadLine()) != null)
					{
						items = line.Split(',');

						// Always an odd number of items in the list, items are comma-delineated
						// First item is the cutscene name, followed by "start and end" point pairs
						if(items.Length % 2 != 1)
						{
							throw new Exception("Badly formatted cutscene timing file for cutscene " + CameraFileName);
						}

						// Add to the list
						if(items[0] == CameraFileName)
						{
							for(var i = 1; i < items.Length; ++i)
							{
								returnVal.Add(int.Parse(items[i]));
							}
						}
					}
				}
			}
			catch(Exception e)
			{
				// A read, parse or format error is logged and fails the step.
				Console.WriteLine(e.Message);
				throw;
			}

			return returnVal;
		}

		public override void Run()
		{
			uint dataSize = (uint)WaveFile.Data.RawData.Length;
			uint sampleBits = WaveFile.Format.SignificantBitsPerSample;
			// Integer division: 48000 Hz gives 1600 samples per frame.
			uint sampPerFrame = WaveFile.Format.SampleRate / 30; // 30 is hard-coded framerate

			// dataSize is unsigned, so this throws only for empty data.
			if (dataSize <= 0)
			{
				throw new Exception("Length is less than or equal to 0. What's going on here?");
			}

			string cutFileName = GetCameraFileNameFromSourceAssetName(WaveProperties.SourceAsset.Name);

			// No association match leaves the wave unchanged.
			if(cutFileName.CompareTo("") == 0)
			{
				return;
			}

			var timesList = GetTimesListFromCameraFileName(cutFileName);
			

			// Edited cutscene
			if(WaveProperties.SourceAsset.Name.ToUpper().Contains("_AUTO_EDIT.WAV"))
			{

				byte[] arr = new byte[dataSize];
				uint startSampleNumber = 0;
				uint skipAtTheBeginningUntil = 0;
				uint skipAtTheBeginningUntilBytes = 0;
				uint skipAtTheEndAfter = dataSize;
				uint skipAtTheEndAfterBytes = dataSize;
				uint tmpSamp;

				// timesList[0] is not read here; keeping starts at byte 0 and stops at frame
				// timesList[1]. For example, 10 frames at 48000 Hz and 16 bits is 16000 samples,
				// 256000 bits, 32000 bytes. With an empty list the end stays at dataSize, so every
				// byte is copied.
				if(timesList.Count != 0)
				{
					skipAtTheBeginningUntilBytes = 0;
					skipAtTheEndAfter = (uint)timesList[1] * sampPerFrame;
					tmpSamp = skipAtTheEndAfter * sampleBits;

					if(tmpSamp % 8 != 0)
					{
						throw new Exception("Number of bytes to skip isn't a whole number!");
					}
					
					skipAtTheEndAfterBytes = tmpSamp / 8;

					// An odd byte offset moves up by one so it falls on a 2-byte boundary.
					if(skipAtTheEndAfterBytes % 2 == 1)
					{
						++skipAtTheEndAfterBytes;
					}
				}

				int current_pair_index = 2;
				uint curLoc = 0;
				uint countTheLoops = 0;
				bool endOfTheFileReached = false; // Avoid breaking in a loop.

				// Each pass either skips or copies one source byte, so countTheLoops equals curLoc
				// + startSampleNumber, the current source position. Bytes are kept from the
				// current begin offset up to, but not including, the end offset.
				while((!endOfTheFileReached) && ((curLoc + startSampleNumber) < dataSize))
				{
					if(countTheLoops < skipAtTheBeginningUntilBytes)
					{
						++startSampleNumber;
					} 
					else if(countTheLoops >= skipAtTheEndAfterBytes)
					{
						// The byte at an end offset is skipped while the next start/end pair,
						// taken from index 2 onward, is loaded. When the pairs run out the loop
						// stops.
						++startSampleNumber;

						if(current_pair_index >= timesList.Count)
						{
							endOfTheFileReached = true;
						} 
						else
						{
							skipAtTheBeginningUntil = (uint)timesList[current_pair_index++] * sampPerFrame;
							tmpSamp = skipAtTheBeginningUntil * sampleBits;

							
							if(tmpSamp % 8 != 0)
							{
								throw new Exception("Number of bytes to skip isn't a whole number!");
							}

							skipAtTheBeginningUntilBytes = tmpSamp / 8;

							if(skipAtTheBeginningUntilBytes % 2 == 1)
							{
								++skipAtTheBeginningUntilBytes;
							}

							skipAtTheEndAfter = (uint)timesList[current_pair_index++] * sampPerFrame;
							tmpSamp = skipAtTheEndAfter * sampleBits;

							if(tmpSamp % 8 != 0)
							{
								throw new Exception("Number of bytes to skip isn't a whole number!");
							}

							skipAtTheEndAfterBytes = tmpSamp / 8;

							if(skipAtTheEndAfterBytes % 2 == 1)
							{
								++skipAtTheEndAfterBytes;
							}
						}
					}
					else
					{
						arr[curLoc] = WaveFile.Data.RawData[curLoc + startSampleNumber];
						++curLoc;
					}

					++countTheLoops;
				}

				// The final length is the number of bytes kept.
				uint finalLength = curLoc;
				byte[] finalArr = new byte[finalLength];

				// Copies only the kept prefix of arr, which was sized for the whole data.
				for(countTheLoops = 0; countTheLoops < finalLength; ++countTheLoops)
				{
					finalArr[countTheLoops] = arr[countTheLoops];
				}
				
				WaveFile.Data = new bwDataChunk(finalArr, finalLength);
			}
			// Trimmed cutscene
			else if(WaveProperties.SourceAsset.Name.ToUpper().Contains("_TRIMMED.WAV"))
			{
				// Drops the bytes of the first timesList[0] frames and keeps the rest, without
				// even rounding. For example, 5 frames at 48000 Hz and 16 bits drops 16000 bytes.
				uint afterSamples = (uint)timesList[0] * sampPerFrame;
				uint tmpSamp = afterSamples * sampleBits;

				if(tmpSamp % 8 != 0)
				{
					throw new Exception("Number of bytes to skip isn't a whole number!");
				}

				uint afterThisManyBytes = tmpSamp / 8;
				uint finalLength = dataSize - afterThisManyBytes;
				byte[] finalArr = new byte[finalLength];

				for(uint i = 0; i < finalLength && (i + afterThisManyBytes) < dataSize; ++i)
				{
					finalArr[i] = WaveFile.Data.RawData[i + afterThisManyBytes];
				}

				WaveFile.Data = new bwDataChunk(finalArr, finalLength);
			}
		}
	}

}
