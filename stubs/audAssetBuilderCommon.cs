// Stand-in for audAssetBuilderCommon, a library of the program's maker that can't be had: the base
// of a wave build step, started as "<program> <input.wav> <output.wav>".
using System.IO;
using Wavelib;

namespace audAssetBuilderCommon
{
	public abstract class WaveBuildBase
	{
		private readonly string[] m_Args;

		public WaveBuildBase(string[] args)
		{
			m_Args = args;
		}

		public bwWaveFile WaveFile { get; private set; }

		public WaveBuildProperties WaveProperties { get; } = new WaveBuildProperties();

		public abstract void Run();

		// Loads the input wave, lets the step rewrite it, and saves it to the output path.
		public void Execute()
		{
			WaveFile = new bwWaveFile(m_Args[0]);
			WaveProperties.SourceAsset.Name = Path.GetFileName(m_Args[0]);
			Run();
			WaveFile.Save(m_Args[1]);
		}
	}

	public class WaveBuildProperties
	{
		public SourceAssetProperties SourceAsset { get; } = new SourceAssetProperties();
	}

	public class SourceAssetProperties
	{
		public string Name { get; set; }
	}
}
