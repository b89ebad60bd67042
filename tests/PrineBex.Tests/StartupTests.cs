/*
 * Checks startup of PridaFenModule by passing a recording _qlBaqWoEVAVH2WZL5dolBUgoo6K into the
 * chain started at _hADvzYPDYavQJyD4QUOnr7HXt2C. The recorder keeps the reader it resolves in
 * Construct and logs each call. The test then requires a SingleServerConfigReader, a
 * ManagedProcessService on ProjectDependencyModule.Instance, and exactly one Construct before one
 * Run.
 */
using System.Collections.Generic;
using Gardalor.ConfigProviding;
using Gardalor.GUI;
using Gardalor.GUI.MainWindow.Plugin;
using Xunit;

namespace PrineBex.Tests
{
    public class StartupTests
    {
        private sealed class RecordingConstructor : _qlBaqWoEVAVH2WZL5dolBUgoo6K
        {
            public readonly List<string> Calls = new List<string>();
            public ISingleServerConfigReader Reader;

            public void Construct(_hBt1Vhb40848Bmm4EdCs4KiaH5P serviceLocator)
            {
                // Captured here so the first assertion can check which reader the locator gave.
                Reader = serviceLocator._kaUVJumxgUSoHOwNPLui7u0nTFe<ISingleServerConfigReader>();
                Calls.Add("Construct");
            }

            public void Run(_Bwkp3zAiNenZyTlErRVdqYTwPQE appTerminator)
            {
                Calls.Add("Run");
            }

            public void Release()
            {
            }
        }

        [Fact]
        public void StartRunsPridaFenModuleWithItsReaderAndProcessService()
        {
            var constructor = new RecordingConstructor();

            _hADvzYPDYavQJyD4QUOnr7HXt2C._4LZgiuuLLJXdX5tqI6byGN7lyft<PridaFenModule>(constructor)._xNd1szSE2FNZUfDTVPWuM8x9nSc();

            Assert.IsType<SingleServerConfigReader>(constructor.Reader);
            Assert.IsType<ManagedProcessService>(ProjectDependencyModule.Instance.ManagedProcessService);
            // Equal compares the whole sequence, so an extra or repeated call, or Run before
            // Construct, fails the test.
            Assert.Equal(new[] { "Construct", "Run" }, constructor.Calls);
        }
    }
}
