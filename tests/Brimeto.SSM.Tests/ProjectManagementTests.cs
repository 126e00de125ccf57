/*
 * Tests ProjectManagement's backing-file calls on new files in the temp folder: a created file
 * exists and verifies, creating over an existing file throws IOException, verifying a missing file
 * throws, and IsHostRunning reports true.
 */
using System;
using System.IO;
using Brimeto.Survey.Project.SyncService;
using Xunit;

namespace Brimeto.SSM.Tests
{
    public class ProjectManagementTests
    {
        private static string NewPath()
        {
            // A new Guid on each call gives every test a file name no other test uses.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".sdf");
        }

        [Fact]
        public void CreateBackingFileMakesAFileThatVerifies()
        {
            string path = NewPath();
            using (ProjectManagement management = new ProjectManagement())
            {
                management.CreateBackingFile(path);
                Assert.True(File.Exists(path));
                Assert.True(management.VerifyBackingFile(path));
            }
        }

        [Fact]
        public void CreateOnAnExistingFileAndVerifyOfAMissingFileThrow()
        {
            string path = NewPath();
            using (ProjectManagement management = new ProjectManagement())
            {
                management.CreateBackingFile(path);
                Assert.Throws<IOException>(() => management.CreateBackingFile(path));
                // The second NewPath names a file that was never created, so verification must
                // throw FileNotFoundException rather than return false.
                Assert.Throws<FileNotFoundException>(() => management.VerifyBackingFile(NewPath()));
            }
        }

        [Fact]
        public void IsHostRunningAnswersTrue()
        {
            using (ProjectManagement management = new ProjectManagement())
            {
                Assert.True(management.IsHostRunning());
            }
        }
    }
}
