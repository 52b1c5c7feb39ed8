/*
 * Turns grids of packed integer coordinates into longitude/latitude text and a path length, and
 * also reads and writes small binary records, pulls text out between tags, and builds quadkey
 * strings. GetMessageLength decodes each row with ConvertValue, formats it with AppendPoint and
 * sums the legs with GetDistance. Every numeric-to-text method formats through the shared
 * NumFormat field, so the constructor must have set its decimal separator to "." first.
 */
using System;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;
using System.Globalization;
using System.IO;

namespace Microsoft.WindowsMobile
{
    public class  SMS
    {
        
        public SMS()
        {
            // Fixes the separator so "f6" output uses "." whatever the device culture is.
            NumFormat.NumberDecimalSeparator = ".";

        }
        
        /// <summary>
        /// 将路径点换算为经纬度字符串并计算总长度
        /// </summary>
        public Object[] GetMessageLength(int[,] nn)
        {
           
            StringBuilder sb = new StringBuilder(100000);
            double totallength = 0;
            // Each row of nn holds one x,y pair, so Total is the number of rows.
            int Total = nn.Length / 2;
            double latend, lngend;
            ConvertValue(nn[0, 0], nn[0, 1], -2, out lngend, out latend);
            AppendPoint(sb, latend, lngend);
            for (int i = 1; i < Total; )
            {
                
                // A row whose first value is 0 marks a break. The next row starts a new segment:
                // it is appended with no distance added, and i skips past it. For rows p0, p1,
                // [0,_], p2, p3 the total is d(p0,p1) + d(p2,p3).
                if (nn[i, 0] == 0)
                {
                    ConvertValue(nn[i + 1, 0], nn[i + 1, 1], -2, out lngend, out latend);
                    AppendPoint(sb, latend, lngend);
                    i++;
                }
                else
                {
                    double lat,lng;
                    ConvertValue(nn[i, 0], nn[i, 1], -2,out lng,out lat);
                    AppendPoint(sb, lat, lng);
                    totallength = totallength+GetDistance(lat, lng, latend, lngend);
                    latend = lat;
                    lngend = lng;
                }
                i++;
                
            }

            // Index 0 holds the total length in metres as a double, and index 1 holds the
            // space-separated "lng,lat,0" list.
            Object[] o = new Object[2];
            o[1] = sb.ToString();
            o[0] = totallength;
            return o;

        }
        /// <summary>
        /// 追加一个经纬度点
        /// </summary>
        private void AppendPoint(StringBuilder sb, double lat, double lng)
        {
            // Writes longitude before latitude with a zero altitude, for example
            // "0.000000,0.000000,0 ".
            sb.Append(lng.ToString("f6", NumFormat));
            sb.Append(',');
            sb.Append(lat.ToString("f6", NumFormat));
            sb.Append(",0 ");
            
        }

        /// <summary>
        ///  计算两点之间的距离（米）
        /// </summary>
        private double GetDistance(double lat1, double lng1, double lat2, double lng2)
        {
            double radlat1,radlat2,a,b;
            double EARTH_RADIUS=6378137;
            radlat1 = lat1 * System.Math.PI / 180.0;
            radlat2 = lat2 * System.Math.PI / 180.0;
            a = radlat1 - radlat2;
            b = lng1 * System.Math.PI / 180.0 - lng2 * System.Math.PI / 180.0;
            // Haversine central angle on a sphere with the radius above, so the result is in
            // metres.
            double result=2 * System.Math.Asin(System.Math.Sqrt(System.Math.Pow(System.Math.Sin(a / 2), 2) + System.Math.Cos(radlat1) * System.Math.Cos(radlat2) * System.Math.Pow( System.Math.Sin(b / 2),2) ));
            result = result * EARTH_RADIUS;
            // Rounds to four decimal places, which is a tenth of a millimetre.
            result = System.Math.Round(result * 10000) / 10000;
            return result;
            
        }
        

        /// <summary>
        /// 由瓦片坐标换算为经纬度
        /// </summary>
        private void ConvertValue(int x, int y, int zoom,out double Lng,out double Lat )
        {
            int size;
            // With zoom -2, size is 1<<27 = 134217728, the full width of the grid.
            size = 1 << (25 - zoom);
            Lng = ((double)x * 360) / size - 180;
            double z = (double)y / size;
            // Inverse Web Mercator. For y = size/2, z is 0.5, exp(0) is 1 and atan(1) is π/4,
            // which gives a latitude of 0.
            Lat = 180 / Math.PI * (2 * Math.Atan(Math.Exp(Math.PI * (1 - 2 * z))) - Math.PI / 2); 
        }


       

      /// <summary>
      /// 读取某节点之间的属性
      /// </summary>
        public Object[] Getstring(string s, string name, int StartIndex)
        {
            Object[] o = new Object[2];
            o[1] = StartIndex;
            string b = "<" + name + ">";
            string e = "</" + name + ">";
            int a = s.IndexOf(b, StartIndex);
            if (a < 0) { o[0] = "";return o; }
            // Searches from a+1 so the closing tag is found after the opening one.
            int c = s.IndexOf(e, a + 1);
            if (c < 0) { o[0] = ""; return o; }
            int d = a + b.Length;

            // Points at the last character of the closing tag. For "<a> x </a>" from index 0 the
            // content is "x" and the index is 9. When nothing is found, the index stays at
            // StartIndex and the content is "".
            o[1] = c + e.Length - 1;
            o[0] = s.Substring(d, c - d).Trim();
            return o;
            
        }

        public void GetMessageEncoding(ArrayList al, Object o)
        {
             al.Add(o);
        }

        public void SetMessageEncoding(ArrayList al, int index, Object o)
        {
            // Index must be in 0..Count; later elements shift up by one.
            al.Insert(index,o);
        }
        /// <summary>
        /// 将经纬度格式化为字符串
        /// </summary>
        public string EncodeSMS(double lat, double lng)
        {
            // Puts latitude first, with a space between, which is the reverse of the order
            // AppendPoint uses.
            return lat.ToString("f6",NumFormat) + " " + lng.ToString("f6",NumFormat);
        }

        public void SendSMS(ArrayList XYArray, DateTime starttime, DateTime endtime, string file)
        {
            FileStream fs = new FileStream(file, FileMode.Create);

            MemoryStream ms = new MemoryStream(XYArray.Count * 4 + 4);
            BinaryWriter bw = new BinaryWriter(ms);
            int Num;
            // Elements must be boxed ints. If the last element is 0, the last two are dropped from
            // the count and from the output.
            if ((int)(XYArray[XYArray.Count - 1]) == 0)
            {
                Num = XYArray.Count - 2;
                bw.Write(Num);
            }
            else
            {
                Num = XYArray.Count;
               bw.Write(Num);}
           
            for (int i = 0; i < Num; i++)
                bw.Write((int)XYArray[i]);
            // After the ints come the start and end times as Windows FILETIME longs.
            bw.Write(starttime.ToFileTime());
            bw.Write(endtime.ToFileTime());
            bw.Close();
          
            byte[] bu = ms.ToArray();
            ms.Close();
            fs.Write(bu, 0, bu.Length);
            fs.Close();
           
        }
        /// <summary>
        /// 瓦片编码
        /// </summary>
        public string GetMessageStatus(int x, int y, int zoom)
        {
            string[,] blocks = new string[2, 2] { { "q", "t" }, { "r", "s" } };
            String quadKey = "";
            for (int i = 0; i < zoom; i++)
            {
                // Each level prepends a letter chosen from the low bits of x and y, so the
                // coarsest level comes first. For x=1, y=2, zoom=2 the result is "ttr", and zoom 0
                // gives "t".
                quadKey = blocks[x % 2, y % 2] + quadKey;
                x /= 2;
                y /= 2;
            }

            return "t" + quadKey;
        }

       

        /// <summary>
        /// 读取编码数据
        /// </summary>
        /// <param name="br"></param>
        public int[] ReadMessageData(BinaryReader br)
        {
            // Reads four Int32 values in order and subtracts a fixed offset from each.
            int X = br.ReadInt32() - 1250;
            int Y = br.ReadInt32() - 107;
            int Temp = br.ReadInt32()-103 ;
            int Z = br.ReadInt32()-63 ;
            int[] record = new int[4];
            record[0] = X; record[1] = Y; record[2] = Temp; record[3] = Z;
            return record;
        }

        enum Flags { SND_SYNC = 0x0000, SND_ASYNC = 0x0001, SND_NODEFAULT = 0x0002, SND_MEMORY = 0x0004, SND_LOOP = 0x0008, SND_NOSTOP = 0x0010, SND_NOWAIT = 0x00002000, SND_ALIAS = 0x00010000, SND_ALIAS_ID = 0x00110000, SND_FILENAME = 0x00020000, SND_RESOURCE = 0x00040004 };

       

        [DllImport("CoreDll.DLL", EntryPoint = "PlaySound", SetLastError = true)]
        private extern static int PlaySound([MarshalAs(UnmanagedType.LPWStr)] string msg, IntPtr hMod, int flags);

        /// <summary>
        /// The field initializer runs before the constructor body, so the constructor can adjust
        /// this object.
        /// </summary>
        private NumberFormatInfo NumFormat = new NumberFormatInfo();
    }
}
