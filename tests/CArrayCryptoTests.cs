/*
 * Checks the CArray helpers and the CCrypto digests and AES routines through their observable
 * results. The array tests cover emptiness, Join with a start and count, deep equality, and Copy
 * and ToArray on one-dimensional, two-dimensional and jagged arrays, with and without converters
 * and fallback values. Each group of refusals starts with LogCapture.Take() to clear earlier
 * messages, then ends with TookError() to confirm that at least one failing call logged an error.
 */
using System;
using System.Linq;
using Xunit;

namespace SystemCore.Tests
{
    public class CArrayCryptoTests
    {
        [Fact]
        public void EmptyChecksJoinsAndEquality()
        {
            Assert.True(CArray.IsNullOrEmpty(null));
            Assert.True(new int[0].IsNullOrEmpty());
            // A 2 by 0 array has no elements, so it counts as empty even though it is not null.
            Assert.True(new int[2, 0].IsNullOrEmpty());
            Assert.False(new int[1, 1].IsNullOrEmpty());

            Assert.Equal("a,b", CArray.Join(",", "a", "b"));
            // Start 1 and count 2 pick "b" and "c"; a start without a count runs to the end, as
            // the next line shows.
            Assert.Equal("b-c", new[] { "a", "b", "c", "d" }.Join("-", 1, 2));
            Assert.Equal("c-d", new[] { "a", "b", "c", "d" }.Join("-", 2));
            // A start below zero joins from the first element, and a start equal to the length
            // joins nothing.
            Assert.Equal("a-b", new[] { "a", "b" }.Join("-", -3));
            Assert.Equal(string.Empty, new[] { "a" }.Join("-", 1));
            Assert.Equal("1;2", new[] { 1, 2 }.Join(";"));
            Assert.Equal("1 x", CArray.Join(" ", 1, "x"));
            Assert.Equal("p.q", new[] { "p", "q" }.Where(s => true).Join("."));
            Assert.Equal(string.Empty, CArray.Join(",", (string[])null));

            Assert.True(CArray.Equals(new[] { 1, 2 }, new[] { 1, 2 }));
            Assert.False(CArray.Equals(new[] { 1, 2 }, new[] { 2, 1 }));
            Assert.False(CArray.Equals(new[] { 1 }, null));
            Assert.True(CArray.Equals((int[])null, null));
            // Jagged arrays are compared element by element into their inner arrays, so a
            // differing inner length or a missing inner array makes them unequal.
            Assert.True(CArray.Equals(new[] { new[] { 1 }, new[] { 2, 3 } }, new[] { new[] { 1 }, new[] { 2, 3 } }));
            Assert.False(CArray.Equals(new[] { new[] { 1 }, new[] { 2, 3 } }, new[] { new[] { 1 }, new[] { 2 } }));
            Assert.False(CArray.Equals(new[] { new[] { 1 } }, new[] { new[] { 1 }, null }));
        }

        [Fact]
        public void OneDimensionCopiesWithLengthsAndIndexes()
        {
            int[] from = { 1, 2, 3, 4, 5 };
            int[] to = new int[4];
            // Two elements starting at source index 1, that is 2 and 3, land at target indexes 2
            // and 3, and the first two target slots keep their zeros.
            Assert.True(from.Copy(to, "same", 2, 1, 2));
            Assert.Equal(new[] { 0, 0, 2, 3 }, to);

            string[] text = new string[3];
            // A count of uint.MaxValue copies only what remains from index 3, so 4 and 5 become
            // "40" and "50" and the last target slot stays null; "?" is the fallback for a failed
            // conversion.
            Assert.True(from.Copy(text, i => (i * 10).ToString(), "?", "convert", uint.MaxValue, 3));
            Assert.Equal(new[] { "40", "50", null }, text);

            object[] mixed = { "1", "x", "3" };
            int[] parsed = new int[3];
            // int.Parse throws on "x", so the fallback -1 is stored in its slot and the copy still
            // succeeds.
            Assert.True(((Array)mixed).Copy(parsed, o => int.Parse((string)o), -1));
            Assert.Equal(new[] { 1, -1, 3 }, parsed);

            Array untyped = new long[2];
            // One element from source index 1 goes to target index 0, so 8 is copied and the
            // second slot stays 0.
            Assert.True(((Array)new long[] { 7, 8 }).Copy(untyped, "untyped", 1, 1, 0));
            Assert.Equal(new long[] { 8, 0 }, untyped);

            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, from.ToArray1());
            Assert.Equal(new[] { 2.0, 4.0 }, new[] { 1, 2 }.ToArray1(i => i * 2.0));
            // Without a fallback argument, a failed cast of "y" leaves the element at 0.
            Assert.Equal(new[] { 3, 0 }, ((Array)new object[] { 3, "y" }).ToArray1(o => (int)o));
            Assert.Empty(new int[0].ToArray1());

            LogCapture.Take();
            // Source index 5 is past the end of the five-element array; the next call asks for
            // target index 4 in a four-element target. Both are refused.
            Assert.False(from.Copy(to, "index", 1, 5, 0));
            Assert.False(from.Copy(to, "index", 1, 0, 4));
            Assert.False(from.Copy(to, (Converter<int, int>)null));
            Assert.False(((int[])null).Copy(to));
            Assert.True(LogCapture.TookError());
        }

        [Fact]
        public void TwoDimensionAndJaggedCopies()
        {
            int[,] grid = { { 1, 2, 3 }, { 4, 5, 6 } };
            Assert.Equal(grid, grid.ToArray2());
            Assert.Equal(new[,] { { "1", "2", "3" }, { "4", "5", "6" } }, grid.ToArray2(i => i.ToString()));
            Assert.Equal(new[,] { { 1L, 2L } }, ((Array)new object[,] { { 1L, 2L } }).ToArray2(o => (long)o));
            // A one-dimensional source has no second dimension, so ToArray2 returns null instead
            // of an array.
            Assert.Null(((Array)new int[2]).ToArray2(o => (int)o));
            // The zero-length second dimension does not stop the copy from keeping the first
            // dimension's length of 2.
            Assert.Equal(2, new int[2, 0].ToArray2().GetLength(0));

            // Dimension 1 is the inner index, dimension 2 the outer: copy one column and one row
            // from [1, 1] to [0, 0].
            int[,] target = new int[2, 3];
            Assert.True(grid.Copy(target, "grid", 2, 1, 1, 1, 0, 0));
            // grid[1, 1] = 5 and grid[1, 2] = 6 land in target[0, 0] and target[0, 1]; the rest of
            // target stays zero.
            Assert.Equal(new[,] { { 5, 6, 0 }, { 0, 0, 0 } }, target);
            double[,] halves = new double[2, 3];
            Assert.True(grid.Copy(halves, i => i / 2.0));
            // halves[1, 2] comes from grid[1, 2] = 6, and 6 / 2.0 = 3.0.
            Assert.Equal(3.0, halves[1, 2]);
            // The one-element object array fills only target[0, 0], with the length of "x", which
            // is 1.
            Assert.True(((Array)new object[,] { { "x" } }).Copy(target, o => ((string)o).Length, -1));
            Assert.Equal(1, target[0, 0]);

            int[][] jagged = { new[] { 1, 2 }, new[] { 3 } };
            int[][] copy = jagged.ToArray2X();
            Assert.True(CArray.Equals(jagged, copy));
            // The copy holds new inner arrays with equal contents, so a change to one side's rows
            // does not reach the other.
            Assert.NotSame(jagged[0], copy[0]);
            Assert.Equal(new[] { "3" }, jagged.ToArray2X(i => i.ToString())[1]);
            Assert.Equal(new[] { 9 }, ((Array)new object[] { new object[] { 9 } }).ToArray2X(o => (int)o)[0]);
            Assert.Empty(new[] { new int[0] }.ToArray2X()[0]);

            int[][] part = { new int[2], new int[2], new int[2] };
            Assert.True(jagged.Copy(part, "jagged", 1, 1, 1, 0, 0, 1));
            Assert.Equal(new[] { 0, 0 }, part[0]);
            // jagged[0][1], which is 2, lands in part[1][0]; part[0] and part[2] are untouched.
            Assert.Equal(new[] { 2, 0 }, part[1]);

            LogCapture.Take();
            // A one-dimensional source cannot be copied into a two-dimensional target.
            Assert.False(((Array)new int[2]).Copy(target, o => (int)o));
            // Source inner index 3 is past grid's three columns; in the next call, source outer
            // index 2 is past jagged's two rows.
            Assert.False(grid.Copy(target, "grid", 1, 1, 3, 0, 0, 0));
            Assert.False(jagged.Copy(part, "jagged", 1, 1, 0, 2, 0, 0));
            Assert.True(LogCapture.TookError());
        }

        [Fact]
        public void AesRoundTripsAndDigestsAreKnown()
        {
            string secret = CCrypto.AesEncrypt("hello, 世界", "key-1");
            Assert.NotEqual(string.Empty, secret);
            // The cipher text contains neither '/' nor '+', so it can be placed in a path or a
            // query without escaping.
            Assert.DoesNotContain("/", secret);
            Assert.DoesNotContain("+", secret);
            // Encrypting the same text with the same key twice gives different output, so cipher
            // texts cannot be compared to test for equal plain texts.
            Assert.NotEqual(secret, CCrypto.AesEncrypt("hello, 世界", "key-1"));
            Assert.Equal("hello, 世界", CCrypto.AesDecrypt(secret, "key-1"));
            Assert.NotEqual("hello, 世界", CCrypto.AesDecrypt(secret, "key-2"));
            // A key longer than sixteen characters still round-trips.
            Assert.Equal("long", CCrypto.AesDecrypt(CCrypto.AesEncrypt("long", "a key longer than sixteen"), "a key longer than sixteen"));
            // The text encoding must be the same on both sides; here both use UTF-16.
            Assert.Equal("hello, 世界", CCrypto.AesDecrypt(CCrypto.AesEncrypt("hello, 世界", "key-1", System.Text.Encoding.Unicode), "key-1", System.Text.Encoding.Unicode));

            // Digests come back as uppercase hexadecimal text.
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", CCrypto.Sha1Encrypt("abc"));
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", CCrypto.Md5Encrypt("abc"));

            LogCapture.Take();
            Assert.Equal(string.Empty, CCrypto.AesEncrypt("", "k"));
            Assert.Equal(string.Empty, CCrypto.AesDecrypt("abc", ""));
            // Input that is not a valid cipher text for the key gives an empty string rather than
            // an exception.
            Assert.Equal(string.Empty, CCrypto.AesDecrypt("AAAA", "k"));
            Assert.Equal(string.Empty, CCrypto.Sha1Encrypt(null));
            Assert.Equal(string.Empty, CCrypto.Md5Encrypt(""));
            Assert.True(LogCapture.TookError());
        }
    }
}
