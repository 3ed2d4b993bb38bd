using System.Security.Cryptography;
using GunGodz.SaveLoad;
using GunGodz.Users;
using UnityEngine;
using Xunit;

namespace GunGodz.Tests
{
    public class SaveTests
    {
        [Fact]
        public void GuestSaveIsReadBackFromPlayerPrefsByAFreshLoad()
        {
            TestWorld.Fresh();
            Engine.RunUntil(() => SaveService.Instance.Load().IsCompleted, 1f);
            Assert.False(PlayLab.Instance.IsLoggedIn);

            User.Instance.Nickname = "Rex";
            User.Instance.CharacterID = "HUSKY";
            SaveService.Instance.Save();
            PlayerPrefs.Save();

            PlayerPrefs.Reload();
            UserSaveModel.Instance = null;
            var load = SaveService.Instance.Load();
            Engine.RunUntil(() => load.IsCompleted, 1f);

            Assert.Equal("Rex", User.Instance.Nickname);
            Assert.Equal("HUSKY", User.Instance.CharacterID);
            Assert.Equal("guest", User.Instance.UniqueId);
        }

        [Fact]
        public void CharacterDefaultsToDobbermanWhenNoneIsSaved()
        {
            TestWorld.Fresh();
            var load = SaveService.Instance.Load();
            Engine.RunUntil(() => load.IsCompleted, 1f);

            Assert.Equal("DOBBERMAN", User.Instance.CharacterID);
            Assert.Equal("DOBBERMAN", UserSaveModel.Instance.public_data.character);
        }

        [Fact]
        public void AesEncoderRoundTripsAndRefusesAnotherPassword()
        {
            var encoder = new AESEncoder("secret");
            byte[] encoded = encoder.EncodeData("{\"nickname\":\"Rex\"}");

            Assert.DoesNotContain("Rex", System.Text.Encoding.UTF8.GetString(encoded));
            Assert.Equal("{\"nickname\":\"Rex\"}", encoder.DecodeData(encoded));
            Assert.Equal("{\"nickname\":\"Rex\"}", new AESEncoder("secret").DecodeData(encoded));
            Assert.ThrowsAny<CryptographicException>(() => new AESEncoder("other").DecodeData(encoded));
        }
    }
}
