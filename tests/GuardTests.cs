namespace DorbeVex.Integration.Ace.Tests
{
    #region Usings

    using System;

    using Xunit;

    #endregion

    /// <summary>
    /// The guards as a caller meets them, before the native library is reached.
    /// </summary>
    public class GuardTests
    {
        [Fact]
        public void EmptyArgumentsAreRefused()
        {
            var compress = Assert.Throws<ArgumentException>(() => new AceWrapper().CompressFile(string.Empty, "a.ace"));
            Assert.Equal("initialFile", compress.ParamName);

            var uncompress = Assert.Throws<ArgumentException>(() => new UncompressAceProcess(string.Empty, "out"));
            Assert.Equal("archiveFile", uncompress.ParamName);
        }
    }
}
