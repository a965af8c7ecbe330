/*
 * Writes raw sample dictionaries to a stream with ObjectArrayDictionary2, reads them back, and
 * checks when rows may be replaced. AddData builds the extendable kind and the constructor builds
 * a fixed one. The stream has to be rewound between WriteToStream and ReadFromStream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Privivia.ObdeRex.Domain.Entities.System.Collections.Generic;
using Xunit;

namespace Privivia.ObdeRex.Tests.Domain
{
    /// <summary>
    /// A test's raw samples as TestData stores them in the database and reads them back.
    /// </summary>
    public class RawDataStorageTests
    {
        [Fact]
        public void SamplesComeBackWithTheirTypesAndEmptyRowsAreDropped()
        {
            // Of these four rows only keys 10 and 30 are read back: the null row and the row at
            // key 0 are not.
            var samples = ObjectArrayDictionary2.AddData(new Dictionary<int, object[]>
            {
                { 0, new object[] { 1 } },
                { 10, new object[] { (byte)1, (short)-2, 3, 4.5f, 6.25d, (ushort)7, 8u } },
                { 20, null },
                { 30, new object[] { 99 } },
            });

            var stream = new MemoryStream();
            ObjectArrayDictionary2.WriteToStream(samples, stream);
            // This rewinds the stream; without it the reader would start at the end of what was
            // just written.
            stream.Position = 0;
            var read = ObjectArrayDictionary2.ReadFromStream(stream);

            Assert.Equal(new[] { 10, 30 }, read.Keys);
            // Each element keeps its own CLR type (byte, short, int, float, double, ushort, uint),
            // not just its value.
            Assert.Equal(new object[] { (byte)1, (short)-2, 3, 4.5f, 6.25d, (ushort)7, 8u }, read[10]);
            Assert.True(read.CanExtend);
            // Data that was read back may be extended but has not been yet.
            Assert.False(read.IsExtended);
        }

        [Fact]
        public void NothingStoredReadsAsNoData()
        {
            var stream = new MemoryStream();
            ObjectArrayDictionary2.WriteToStream(ObjectArrayDictionary2.AddData(new Dictionary<int, object[]> { { 0, new object[] { 1 } } }), stream);
            stream.Position = 0;

            // When only the key 0 row was stored, the reader returns null rather than an empty
            // dictionary.
            Assert.Null(ObjectArrayDictionary2.ReadFromStream(stream));
        }

        [Fact]
        public void RowsAreReplacedOnlyWhenTheDataMayBeExtended()
        {
            // Built with both flags false, this data refuses any row replacement.
            var fixedData = new ObjectArrayDictionary2(false, false, new Dictionary<int, object[]> { { 1, new object[] { 1 } } });
            var extendable = ObjectArrayDictionary2.AddData(new Dictionary<int, object[]> { { 1, new object[] { 1 } } });

            Assert.Throws<InvalidOperationException>(() => fixedData[1] = new object[] { 2 });
            extendable[1] = new object[] { 2 };
            // Replacing a row on extendable data marks it as extended and keeps the new row.
            Assert.True(extendable.IsExtended);
            Assert.Equal(new object[] { 2 }, extendable[1]);
        }
    }
}
