// Stand-in for the phone: its settings (data folder, meters in range, barometer, Bluetooth, screen, internet), from the command line.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Phone
{
    public sealed class PhoneOptions
    {
        /// <summary>The phone's data folder; null keeps the Android stand-in's default.</summary>
        public string DataDir { get; set; }

        /// <summary>JSON files of simulated SADPmini meters in Bluetooth range.</summary>
        public List<string> Meters { get; } = new List<string>();

        /// <summary>The barometer's reading in hPa; null: the phone has no barometer.</summary>
        public double? Barometer { get; set; }

        public bool Bluetooth { get; set; } = true;

        public int ScreenWidth { get; set; } = 1080;

        public int ScreenHeight { get; set; } = 1920;

        public bool Internet { get; set; } = true;

        /// <summary>The head assembly (.dll); null: the one beside the phone that has a MainLauncher activity.</summary>
        public string Head { get; set; }

        /// <summary>The head's AndroidManifest.xml; null: found beside the head or in its project folder.</summary>
        public string Manifest { get; set; }

        /// <summary>The head's Assets folder; null: found beside the head or in its project folder.</summary>
        public string Assets { get; set; }

        public static PhoneOptions Parse(IList<string> args)
        {
            var o = new PhoneOptions();
            for (int i = 0; i < args.Count; i++)
            {
                string Next() => i + 1 < args.Count ? args[++i] : throw new ArgumentException("missing value after " + args[i]);
                switch (args[i])
                {
                    case "--data": o.DataDir = Next(); break;
                    case "--meter": o.Meters.Add(Next()); break;
                    case "--barometer": o.Barometer = double.Parse(Next(), CultureInfo.InvariantCulture); break;
                    case "--bluetooth":
                        var bt = Next();
                        o.Bluetooth = bt == "on" ? true : bt == "off" ? false : throw new ArgumentException("--bluetooth on|off");
                        break;
                    case "--screen":
                        var parts = Next().ToLowerInvariant().Split('x');
                        if (parts.Length != 2) throw new ArgumentException("--screen WxH");
                        o.ScreenWidth = int.Parse(parts[0], CultureInfo.InvariantCulture);
                        o.ScreenHeight = int.Parse(parts[1], CultureInfo.InvariantCulture);
                        break;
                    case "--no-internet": o.Internet = false; break;
                    case "--head": o.Head = Next(); break;
                    case "--manifest": o.Manifest = Next(); break;
                    case "--assets": o.Assets = Next(); break;
                    default: throw new ArgumentException("unknown option " + args[i]);
                }
            }
            return o;
        }

        public const string Usage =
            "Phone [--data DIR] [--meter FILE.json]... [--barometer HPA] [--bluetooth on|off] [--screen WxH] [--no-internet]\n" +
            "      [--head HEAD.dll] [--manifest AndroidManifest.xml] [--assets DIR]\n" +
            "commands: tap TEXT | type FIELD TEXT | pick PICKER ITEM | toggle SWITCH | touch X Y | swipe left|right | png FILE | back | wait SECONDS | quit\n" +
            "          (quote a FIELD, PICKER or ITEM that has spaces if it is ambiguous: type \"First name\" John)";
    }
}
