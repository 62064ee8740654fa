/*
 * Checks the two stores the game keeps outside a scene. The first is the tagged-value Files API:
 * each value must read back after Engine.Reset, the stored text must not hold them in plain form,
 * and Delete drops a whole file while leaving the others intact. The second is UniqueIdRegistry,
 * which counts registrations per id. It is static, so the test clears it first so that earlier
 * registrations cannot skew the counts.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace MindControl.Tests
{
    public class PersistenceTests
    {
        [Fact]
        public void FilesKeepEachTaggedValueAcrossAFreshStartAndDeleteRemovesTheFile()
        {
            using (new Game())
            {
                Files.Save(true, Files.gameInfo, Files.gameStartedTag);
                // One file holds values of different types under different tags, so a level file
                // can hold an int lock value beside a float best time.
                Files.Save(3, Files.levelDetails, "Level1" + Files.lockedTag);
                Files.Save(12.5f, Files.levelDetails, "Level1" + Files.bestTimeTag);
                Files.Save("The Lab", Files.levelDetails, Files.levelNamesTag + 1);
                Files.Save(new Vector3(1f, 2f, 3f), Files.persistentObjs, "cam" + Files.collectCamRotTag);
                // The reset sits between saving and loading, so every load below is a read-back
                // after a fresh start.
                Engine.Reset();

                Assert.True(Files.Exists(Files.gameInfo, Files.gameStartedTag));
                Assert.False(Files.Exists(Files.gameInfo, Files.tutorialCompleteTag));
                Assert.True(Files.Load<bool>(Files.gameInfo, Files.gameStartedTag));
                Assert.Equal(3, Files.Load<int>(Files.levelDetails, "Level1" + Files.lockedTag));
                Assert.Equal(12.5f, Files.Load<float>(Files.levelDetails, "Level1" + Files.bestTimeTag));
                Assert.Equal("The Lab", Files.Load<string>(Files.levelDetails, Files.levelNamesTag + 1));
                Assert.Equal(new Vector3(1f, 2f, 3f), Files.Load<Vector3>(Files.persistentObjs, "cam" + Files.collectCamRotTag));
                // The level name must not appear as plain text in the file on disk.
                Assert.DoesNotContain("The Lab", File.ReadAllText(Path.Combine(Application.persistentDataPath, Files.levelDetails)));

                Files.Delete(Files.levelDetails);
                Assert.False(Files.Exists(Files.levelDetails, "Level1" + Files.lockedTag));
                Assert.True(Files.Exists(Files.gameInfo, Files.gameStartedTag));
            }
        }

        [Fact]
        public void UniqueIdRegistryCountsEachRegistrationUntilCleared()
        {
            UniqueIdRegistry.ClearList();
            UniqueIdRegistry.Register("a");
            UniqueIdRegistry.Register("a");
            UniqueIdRegistry.Register("b");
            Assert.True(UniqueIdRegistry.CheckContains("a"));
            Assert.Equal(2, UniqueIdRegistry.GetOccurances("a"));
            // Deregister removes one occurrence, not the id, so 2 becomes 1.
            UniqueIdRegistry.Deregister("a");
            Assert.Equal(1, UniqueIdRegistry.GetOccurances("a"));
            UniqueIdRegistry.ClearList();
            Assert.False(UniqueIdRegistry.CheckContains("b"));
        }
    }
}
