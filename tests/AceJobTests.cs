/*
 * Runs compression and extraction through AceWrapper and UncompressAceProcess on real files in a
 * temporary folder that each test instance creates for itself, with parallel test runs turned off
 * for the whole assembly. Each test writes a fixed source file and compresses it to data.ace. It
 * then checks the extracted bytes, the progress reports, the process state and events, or how
 * failures are reported. A Trace listener, added in the constructor and removed in Dispose,
 * captures log lines so tests can assert on them.
 */
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DorbeVex.Integration.Ace.Tests
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text;

    using DorbeVex.Common;

    using Xunit;

    #endregion

    /// <summary>
    /// Compressing and extracting through the Ace32 stand-in, one test at a time since the
    /// library keeps one global state.
    /// </summary>
    public class AceJobTests : IDisposable
    {
        #region Fields

        /// <summary>
        /// A new GUID per instance gives each test its own folder, so tests do not share files;
        /// Dispose deletes it with everything inside.
        /// </summary>
        private readonly string work = Path.Combine(Path.GetTempPath(), "ace-tests-" + Guid.NewGuid().ToString("N"));

        private readonly StringWriter log = new StringWriter();

        private readonly TextWriterTraceListener listener;

        #endregion

        #region Constructors and Destructors

        public AceJobTests()
        {
            Directory.CreateDirectory(this.work);
            this.listener = new TextWriterTraceListener(this.log);
            Trace.Listeners.Add(this.listener);
        }

        public void Dispose()
        {
            // Removing the listener before deleting the folder stops later tests from writing into
            // this instance's StringWriter.
            Trace.Listeners.Remove(this.listener);
            Directory.Delete(this.work, true);
        }

        #endregion

        #region Public Methods

        [Fact]
        public void CompressThenExtractRestoresTheFileWithFullProgress()
        {
            var source = this.WriteSource();
            var size = new FileInfo(source).Length;
            var archive = Path.Combine(this.work, "data.ace");
            var wrapper = new AceWrapper();
            var progress = new List<(long, long)>();
            wrapper.Progress += (value, total) => progress.Add((value, total));

            wrapper.CompressFile(source, archive);
            // The last progress report must be (size, size), here (300000, 300000), meaning every
            // source byte was counted.
            Assert.Equal((size, size), progress[progress.Count - 1]);
            Assert.Equal(0, BitConverter.ToInt32(File.ReadAllBytes(archive), 8));

            progress.Clear();
            var folder = Path.Combine(this.work, "out");
            wrapper.ExtractFile(archive, folder);
            Assert.Equal((size, size), progress[progress.Count - 1]);
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(this.Extracted(folder, source)));

            // A source file that does not exist must surface as an IOException from CompressFile.
            Assert.Throws<IOException>(() => wrapper.CompressFile(Path.Combine(this.work, "missing.bin"), archive));
        }

        [Fact]
        public void UncompressProcessFinishesOnArchivesAndFailsOnOtherFiles()
        {
            var source = this.WriteSource();
            var archive = this.Compress(source);
            var folder = Path.Combine(this.work, "out");
            var process = new UncompressAceProcess(archive, folder);
            var events = new List<string>();
            process.Starting += (sender, e) => events.Add("Starting");
            process.Finished += (sender, e) => events.Add("Finished");

            process.Start();
            Assert.Equal(new[] { "Starting", "Finished" }, events);
            Assert.Equal(UncompressState.Finished, process.State);
            Assert.Equal(string.Empty, process.ErrorMessage);
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(this.Extracted(folder, source)));

            // Reusing the same process on a file that is not an archive must end in the Error
            // state rather than throw from Start, with the failure both in ErrorMessage and in the
            // trace log.
            process.ArchiveFileName = source;
            process.Start();
            Assert.Equal(UncompressState.Error, process.State);
            Assert.Contains("Error decompressing", process.ErrorMessage);
            Assert.Contains("is not ACE archive", this.Log());
        }

        [Fact]
        public void FlippedDataByteFailsTheCrcCheck()
        {
            var archive = this.Compress(this.WriteSource());
            var bytes = File.ReadAllBytes(archive);
            // XOR with 0x55 changes the middle byte of the archive, so extraction must fail with
            // an IOException and log both messages.
            bytes[bytes.Length / 2] ^= 0x55;
            File.WriteAllBytes(archive, bytes);

            Assert.Throws<IOException>(() => new AceWrapper().ExtractFile(archive, Path.Combine(this.work, "out")));
            Assert.Contains("Archive file invalid..", this.Log());
            Assert.Contains("Error decompressing", this.Log());
        }

        [Fact]
        public void ExtractingOverAnExistingFileOverwritesIt()
        {
            var source = this.WriteSource();
            var archive = this.Compress(source);
            var folder = Path.Combine(this.work, "out");
            var target = this.Extracted(folder, source);
            // Creating the folder and pre-filling the target means extraction meets an existing
            // file at exactly the path it will write.
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.WriteAllText(target, "older content");

            new AceWrapper().ExtractFile(archive, folder);
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(target));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Writes a few hundred KB of mixed bytes: random, then repeated text.
        /// </summary>
        private string WriteSource()
        {
            // Seed 7 makes the bytes identical on every run. The first 150000 bytes are random and
            // the last 150000 cycle through the 36-byte line. The cycle is indexed by i, not by
            // the offset into the half, so i = 150000 starts at text[150000 % 36] = text[24].
            var data = new byte[300000];
            new Random(7).NextBytes(data);
            var text = Encoding.ASCII.GetBytes("a line of text that compresses well\n");
            for (var i = data.Length / 2; i < data.Length; i++)
            {
                data[i] = text[i % text.Length];
            }

            var path = Path.Combine(this.work, "data.bin");
            File.WriteAllBytes(path, data);
            return path;
        }

        private string Compress(string source)
        {
            var archive = Path.Combine(this.work, "data.ace");
            new AceWrapper().CompressFile(source, archive);
            return archive;
        }

        /// <summary>
        /// Where an extraction puts the source: under the folder with its stored path.
        /// </summary>
        private string Extracted(string folder, string source)
        {
            // Path.Combine returns its second argument when that is rooted, so the leading '/' is
            // trimmed to nest the stored path under folder: source /tmp/w/data.bin with folder
            // /tmp/w/out gives /tmp/w/out/tmp/w/data.bin.
            return Path.Combine(folder, source.TrimStart('/'));
        }

        private string Log()
        {
            // Flushing first ensures everything traced so far has reached the StringWriter before
            // it is read.
            this.listener.Flush();
            return this.log.ToString();
        }

        #endregion
    }
}
