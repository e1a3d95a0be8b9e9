/*
 * Unit tests for INIFile and CRC16; the assembly attribute turns off parallel runs for every test
 * here, which the client tests need because they share the program folder's files.
 */
using System.IO;
using System.Text;
using NorleRio;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace wxmClient.Tests
    {
    public class NorleRioTests
        {
        [Fact]
        public void IniReadsWhatIsWrittenIgnoringCaseAndMissingKeysReadEmpty()
            {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "[System settings]\r\nMode=1\r\n\r\n[ASYNC]\r\nUser=\r\n");
            INIFile ini = new INIFile(path);
            Assert.Equal("1", ini.Read("SYSTEM SETTINGS", "mode"));
            Assert.Equal(string.Empty, ini.Read("ASYNC", "User"));
            Assert.Equal(string.Empty, ini.Read("ASYNC", "MailboxID"));
            Assert.Equal(string.Empty, ini.Read("Missing", "User"));

            ini.Write("async", "USER", "U000001");
            ini.Write("System settings", "EXE Version", "2.1");
            ini.Write("ODTRIGGER", "Offset", "-1");
            Assert.Equal("U000001", ini.Read("ASYNC", "User"));
            Assert.Equal("2.1", ini.Read("System settings", "EXE Version"));
            // A fresh INIFile on the same path reads what the other wrote, since neither keeps the
            // file in memory.
            Assert.Equal("-1", new INIFile(path).Read("odtrigger", "offset"));
            Assert.Equal("1", ini.Read("System settings", "Mode"));
            File.Delete(path);
            Assert.Equal(string.Empty, ini.Read("ASYNC", "User"));
            }

        [Fact]
        public void Crc16HasTheCcittCheckValue()
            {
            byte[] data = Encoding.ASCII.GetBytes("xx123456789");
            // Offset 2 skips the two x bytes; 0x29B1 is the published CRC-16/CCITT-FALSE check
            // value for "123456789".
            Assert.Equal(0x29B1, CRC16.CRC16_ccitt(data, 2, 9));
            }
        }
    }
