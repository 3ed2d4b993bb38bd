/*
 * Stand-in for the two servers GunGodz talks to, in one console program on loopback only:
 * - the PlayLab backend (accounts and save data over HTTP), PlayLabBackend.cs;
 * - the Photon cloud relay (rooms and messages over TCP), started below from its own class.
 * Options are read by ServerSettings (ports, data file). Runs until Ctrl+C or SIGTERM.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace GunGodz.Server {
    public static class Program {
        public static int Main(string[] args) {
            if(args.Length == 1 && (args[0] == "--help" || args[0] == "-h")) {
                Console.WriteLine(ServerSettings.USAGE);
                return 0;
            }

            ServerSettings settings;
            string error;
            if(!ServerSettings.TryParse(args, out settings, out error)) {
                Console.Error.WriteLine(error);
                Console.Error.WriteLine(ServerSettings.USAGE);
                return 2;
            }

            using(var stop = new CancellationTokenSource()) {
                Console.CancelKeyPress += (sender, e) => {
                    e.Cancel = true;
                    stop.Cancel();
                };
                using(PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => {
                    context.Cancel = true;
                    stop.Cancel();
                })) {
                    // ---- PlayLab backend (HTTP on 127.0.0.1:settings.PlayLabPort)
                    var playLab = new PlayLabBackend(settings);
                    if(!playLab.Start(out error)) {
                        Console.Error.WriteLine("PlayLab backend could not start: " + error);
                        return 1;
                    }

                    // ---- Photon relay (TCP on 127.0.0.1:settings.PhotonPort)
                    var photon = new PhotonRelay(settings);
                    if(!photon.Start(out error)) {
                        Console.Error.WriteLine("Photon relay could not start: " + error);
                        playLab.Stop();
                        return 1;
                    }

                    stop.Token.WaitHandle.WaitOne();

                    photon.Stop();
                    playLab.Stop();
                }
            }
            return 0;
        }
    }
}
