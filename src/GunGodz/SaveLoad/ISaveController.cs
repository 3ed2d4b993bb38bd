/*
 * Saves and loads asynchronously; each task reports success as a bool.
 */
using System.Threading.Tasks;

namespace GunGodz.SaveLoad
{
    public interface ISaveController
    {
        void Init();

        Task<bool> Save();
        Task<bool> Load();
    }
}
