/*
 * Tests for SMS in xUnit, each building its own SMS and input so the tests share no state. Grid
 * coordinates live on a 2^27 Mercator grid, and a 0,0 pair marks a break in a track. The save test
 * writes to a temporary file and reads the binary layout back field by field.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Microsoft.WindowsMobile;
using Xunit;

public class SMSTests
{
    const int Half = 1 << 26; // the middle of the 2^27 grid: longitude 0, latitude 0

    [Fact]
    public void GetMessageLength_CountsNoDistanceAcrossABreak()
    {
        // Rows are x,y grid points, and the 0,0 row is the break. An offset of 1 << 20 is 2^20 /
        // 2^27 * 360 = 2.8125 degrees of longitude, and 1 << 21 is 5.625.
        int[,] path = {
            { Half, Half }, { Half + (1 << 20), Half },
            { 0, 0 },
            { Half - (1 << 21), Half }, { Half - (1 << 20), Half } };

        object[] o = new SMS().GetMessageLength(path);

        // The break row adds no KML entry, so only four points appear, each written as
        // longitude,latitude,0.
        Assert.Equal("0.000000,0.000000,0 2.812500,0.000000,0 -5.625000,0.000000,0 -2.812500,0.000000,0 ", o[1]);
        // each segment is 2.8125 degrees of the equator: 2.8125 * pi / 180 * 6378137 = 313086.0679 m
        Assert.Equal(2 * 313086.0679, (double)o[0], 4);
    }

    [Fact]
    public void Getstring_ReturnsTrimmedTextAndWhereToGoOn()
    {
        string s = "<a> x </a><name> 12.5 </name><name>7</name>";
        SMS sms = new SMS();

        object[] first = sms.Getstring(s, "name", 0);
        Assert.Equal("12.5", first[0]);
        // The returned index 28 lets the next call start past the first match, so that call finds
        // the second value, 7.
        Assert.Equal(28, first[1]);
        Assert.Equal("7", sms.Getstring(s, "name", (int)first[1])[0]);

        object[] missing = sms.Getstring(s, "time", 3);
        // A missing tag gives empty text and leaves the start index at 3.
        Assert.Equal("", missing[0]);
        Assert.Equal(3, missing[1]);
    }

    [Fact]
    public void SendSMS_SavesTheTrackWithoutItsTrailingBreak()
    {
        SMS sms = new SMS();
        ArrayList track = new ArrayList();
        foreach (int v in new[] { 10, 20, 30, 40, 0, 0 })
            sms.GetMessageEncoding(track, v);
        // Each call inserts at the given index and shifts later values, as the read-back order 10,
        // 20, 5, 6, 30, 40 shows.
        sms.SetMessageEncoding(track, 2, 5);
        sms.SetMessageEncoding(track, 3, 6);
        DateTime start = new DateTime(2026, 12, 10, 8, 0, 0, DateTimeKind.Utc);
        DateTime end = start.AddMinutes(42);
        string file = Path.GetTempFileName();

        sms.SendSMS(track, start, end, file);

        using (BinaryReader br = new BinaryReader(File.OpenRead(file)))
        {
            // The file holds the value count, the values, then the start and end file times, and
            // nothing after them.
            Assert.Equal(6, br.ReadInt32());
            foreach (int v in new[] { 10, 20, 5, 6, 30, 40 })
                Assert.Equal(v, br.ReadInt32());
            Assert.Equal(start.ToFileTime(), br.ReadInt64());
            Assert.Equal(end.ToFileTime(), br.ReadInt64());
            Assert.Equal(br.BaseStream.Length, br.BaseStream.Position);
        }
        File.Delete(file);
    }

    [Fact]
    public void EncodeSMS_UsesADecimalPointInAnyCulture()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // German formatting uses a decimal comma, and the finally block restores the old culture
        // for the other tests.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal("52.520007 13.404954", new SMS().EncodeSMS(52.5200066, 13.404954));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void GetMessageStatus_GivesTheQuadtreeKey()
    {
        // x = 100 and y = 010 in binary: from the top level down r, t, q
        Assert.Equal("trtq", new SMS().GetMessageStatus(4, 2, 3));
    }

    [Fact]
    public void ReadMessageData_DecodesARecord()
    {
        MemoryStream ms = new MemoryStream();
        BinaryWriter bw = new BinaryWriter(ms);
        foreach (int v in new[] { 1300, 200, 100, 70 })
            bw.Write(v);
        ms.Position = 0;

        // One record of four Int32 values decodes to these four numbers.
        Assert.Equal(new[] { 50, 93, -3, 7 }, new SMS().ReadMessageData(new BinaryReader(ms)));
    }
}
