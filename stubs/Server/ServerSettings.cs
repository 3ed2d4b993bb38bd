/*
 * Stand-in server: the settings of the program (ports, data file, version string), read from the
 * command line. Everything listens on loopback only.
 *
 *   --playlab-port N        PlayLab backend HTTP port (default 7350)
 *   --photon-port N         Photon relay TCP port (default 5055)
 *   --data FILE             PlayLab accounts and save data (default playlab-data.json in the
 *                           working directory)
 *   --playlab-version TEXT  the version string /version answers (default 1.0)
 */
using System;
using System.Globalization;
using System.IO;

namespace GunGodz.Server {
    public class ServerSettings {
        public const int DEFAULT_PLAYLAB_PORT = 7350;
        public const int DEFAULT_PHOTON_PORT = 5055;
        public const string DEFAULT_DATA_FILE = "playlab-data.json";
        public const string DEFAULT_PLAYLAB_VERSION = "1.0";

        public const string USAGE =
            "usage: GunGodz.Server [--playlab-port N] [--photon-port N] [--data FILE] [--playlab-version TEXT]";

        public int PlayLabPort = DEFAULT_PLAYLAB_PORT;
        public int PhotonPort = DEFAULT_PHOTON_PORT;
        public string DataFile = DEFAULT_DATA_FILE;
        public string PlayLabVersion = DEFAULT_PLAYLAB_VERSION;

        /// <summary>
        /// Reads the options; false with a message on an unknown option or a bad value.
        /// </summary>
        public static bool TryParse(string[] args, out ServerSettings settings, out string error) {
            settings = new ServerSettings();
            error = null;

            for(int i = 0; i < args.Length; i++) {
                string option = args[i];
                if(i + 1 >= args.Length) {
                    error = option.StartsWith("--") ? "missing value after " + option : "unknown argument " + option;
                    return false;
                }
                string value = args[++i];

                switch(option) {
                    case "--playlab-port":
                        if(!TryParsePort(value, out settings.PlayLabPort)) {
                            error = "bad port " + value;
                            return false;
                        }
                        break;
                    case "--photon-port":
                        if(!TryParsePort(value, out settings.PhotonPort)) {
                            error = "bad port " + value;
                            return false;
                        }
                        break;
                    case "--data":
                        if(string.IsNullOrWhiteSpace(value)) {
                            error = "empty data file name";
                            return false;
                        }
                        settings.DataFile = value;
                        break;
                    case "--playlab-version":
                        settings.PlayLabVersion = value;
                        break;
                    default:
                        error = "unknown option " + option;
                        return false;
                }
            }

            settings.DataFile = Path.GetFullPath(settings.DataFile);
            return true;
        }

        private static bool TryParsePort(string text, out int port) {
            return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out port)
                && port > 0 && port <= 65535;
        }
    }
}
