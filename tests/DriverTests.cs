/*
 * The Preinstall Driver utility is checked twice from the same Bench. It first reports a missing
 * Driver folder. After RLMUSB.inf is copied from the build output into that folder, it copies the
 * file into the DriverStore as oem0.inf.
 */
using System.IO;
using Xunit;

namespace PelnoLor.Tests
{
    public class DriverTests
    {
        [Fact]
        public void PreinstallDriverCopiesTheINFIntoTheDriverStore()
        {
            using (Bench B = new Bench())
            {
                B.Choose("Utilities", "Preinstall Driver");
                // The Bench folder starts without a Driver directory, so the first attempt fails.
                Assert.True(B.Shows("Directory does not exist"));

                Directory.CreateDirectory(Path.Combine(B.Folder, "Driver"));
                File.Copy(Path.Combine(Bench.Output, "Driver", "RLMUSB.inf"), Path.Combine(B.Folder, "Driver", "RLMUSB.inf"));
                B.Choose("Utilities", "Preinstall Driver");

                Assert.True(B.Shows("Preinstall complete"));
                Assert.Equal(File.ReadAllText(Path.Combine(B.Folder, "Driver", "RLMUSB.inf")),
                             File.ReadAllText(Path.Combine(B.Folder, "DriverStore", "oem0.inf")));
            }
        }
    }
}
