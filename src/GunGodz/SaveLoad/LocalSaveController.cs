/*
 * Stores the user save model in PlayerPrefs as JSON. Save writes the public and private parts of
 * UserSaveModel.Instance under two keys. Load replaces the Instance with a new model filled from
 * those keys, and with nothing stored it parses "{}" into objects whose fields all keep default
 * values. Both methods return true.
 */
using GunGodz.Users;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace GunGodz.SaveLoad
{
    public class LocalSaveController : ISaveController
    {
        public void Init() {

        }

        public async Task<bool> Save()
        {
            PlayerPrefs.SetString("PublicData", JsonUtility.ToJson(UserSaveModel.Instance.public_data));
            PlayerPrefs.SetString("PrivateData", JsonUtility.ToJson(UserSaveModel.Instance.private_data));

            return true;
        }

        public async Task<bool> Load()
        {
            UserSaveModel.Instance = new UserSaveModel();
            UserSaveModel.Instance.public_data = JsonUtility.FromJson<UserSaveModel.PublicData>(PlayerPrefs.GetString("PublicData", "{}"));
            UserSaveModel.Instance.private_data = JsonUtility.FromJson<UserSaveModel.PrivateData>(PlayerPrefs.GetString("PrivateData", "{}"));

            return true;
        }
    }
}
