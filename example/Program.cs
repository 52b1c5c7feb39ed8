using System;
using System.Collections;
using System.Globalization;
using Microsoft.WindowsMobile;

// Builds a short GPS track with one break, prints it as KML with its length,
// and saves it to the file named by the first argument.
class Program
{
    const int Size = 1 << 27; // the track's Mercator grid is 2^27 points wide
    const double Lat = 39.9087, Lng = 116.3975; // the track's first point

    static void Main(string[] args)
    {
        if (args.Length != 1) { Console.WriteLine("usage: dotnet run --project example -- FILE"); return; }
        SMS sms = new SMS();
        ArrayList track = new ArrayList();
        AddPoint(sms, track, Lat, Lng);
        AddPoint(sms, track, 39.9100, 116.4000);
        // Each value pair is x then y, so two zeros make one break row.
        sms.GetMessageEncoding(track, 0); // 0,0: the fix was lost, the path breaks here
        sms.GetMessageEncoding(track, 0);
        AddPoint(sms, track, 39.9150, 116.4050);
        AddPoint(sms, track, 39.9160, 116.4070);

        int[,] path = new int[track.Count / 2, 2];
        for (int i = 0; i < track.Count; i++)
            path[i / 2, i % 2] = (int)track[i];
        object[] kml = sms.GetMessageLength(path);
        Console.WriteLine("KML coordinates: " + kml[1]);
        Console.WriteLine("Length: " + ((double)kml[0]).ToString("f1", CultureInfo.InvariantCulture) + " m");

        Console.WriteLine("First point: " + sms.EncodeSMS(Lat, Lng));
        int zoom = 15;
        // Shifting the 2^27 grid right by 27 - 15 = 12 bits gives the tile index on the 2^15-wide
        // grid of zoom 15.
        Console.WriteLine("Its tile at zoom " + zoom + ": " + sms.GetMessageStatus(GridX(Lng) >> (27 - zoom), GridY(Lat) >> (27 - zoom), zoom));

        // The track ends on a point, so all 10 values are saved.
        sms.SendSMS(track, DateTime.Now.AddMinutes(-10), DateTime.Now, args[0]);
        Console.WriteLine("Saved " + track.Count + " values to " + args[0]);
    }

    static void AddPoint(SMS sms, ArrayList track, double lat, double lng)
    {
        sms.GetMessageEncoding(track, GridX(lng));
        sms.GetMessageEncoding(track, GridY(lat));
    }

    /// <summary>
    /// Longitude -180 maps to 0 and 180 maps to Size. The cast drops the fraction.
    /// </summary>
    static int GridX(double lng) { return (int)((lng + 180) / 360 * Size); }

    static int GridY(double lat)
    {
        double r = lat * Math.PI / 180;
        // Mercator y grows southward, and latitude 0 gives Size / 2 = 2^26.
        return (int)((1 - Math.Log(Math.Tan(r) + 1 / Math.Cos(r)) / Math.PI) / 2 * Size);
    }
}
