/*
 * Reads a Flash movie to get its stage aspect ratio and an embedded text block. Open takes the
 * bytes from the current site's root web for URLs under its address, or otherwise over http or
 * https. It passes them to ParseStream, which checks the signature, inflates a compressed body,
 * decodes the stage rectangle and walks the tags until it meets tag 667. Both results stay null
 * until a parse sets them, so Open must be called before reading the properties.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.Web;

using ICSharpCode.SharpZipLib.Zip.Compression;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;

namespace DalveNex.SharePoint.WebParts 
{
    public class SwfMetadataReader
    {
        string m_metadata;
        string m_aspectratio;

        public SwfMetadataReader()
        {
        }
        
        public SwfMetadataReader(HttpContext Context) 
        {
        } 

        /// <summary>
        /// Returns ParseStream's result. The url must not be null, and a URL outside the site that
        /// is not absolute makes the Uri constructor throw UriFormatException.
        /// </summary>
        public bool Open(HttpContext Context, String url) 
        {
            bool res = false;
            SPWeb web = SPControl.GetContextSite(Context).RootWeb;
            if (url.StartsWith(web.Url + "/")) 
            {
                SPFile file = web.GetFile(url);
                byte[] b = file.OpenBinary();
                MemoryStream mem = new MemoryStream(b);
                res = ParseStream(mem);
            } 
            else 
            {
                // Outside the site only web addresses are read, so a local file URI is refused.
                string scheme = new Uri(url).Scheme;
                if (scheme != Uri.UriSchemeHttp && scheme != Uri.UriSchemeHttps)
                {
                    throw new ArgumentException("Only http and https addresses can be read outside the site: " + url);
                }
                WebRequest req = WebRequest.Create(url);
                WebResponse resp = req.GetResponse();
                try
                {
                    Stream stream = resp.GetResponseStream();
                    res = ParseStream(stream);
                }
                finally
                {
                    resp.Close();
                }
            }
                
            return res;
        }

        bool ParseStream(Stream str) 
        {
            if (null == str) return false;
            BinaryReader reader = new BinaryReader(str);

            byte s = reader.ReadByte();
            //a movie starts with "FWS" (plain) or "CWS" (compressed); anything else is not one
            if ((s != 0x46 && s != 0x43) || reader.ReadByte() != 0x57 || reader.ReadByte() != 0x53) return false;
            //skip version
            reader.ReadByte();
            //length = file length in bytes - 8
            int length = reader.ReadInt32() - 8;
            if (length < 0) return false;

            byte[] data;
            byte[] temp;
            if (s == 0x43)   //C = Compressed content (not implemented in distributed FlashPlayer versions until 6.0!)
            {
                // Here length is the inflated size; the compressed bytes are usually fewer, so
                // ReadBlock simply stops at the end of the stream.
                temp = ReadBlock(reader, length);
                Inflater decomp = new Inflater();
                decomp.SetInput(temp);
                MemoryStream output = new MemoryStream();
                byte[] chunk = new byte[8192];
                // The loop stops at the expected size, at the end of the deflate stream, or when
                // Inflate makes no progress, so a truncated body gives shorter data instead of an
                // endless loop.
                while (output.Length < length && !decomp.IsFinished)
                {
                    int inflated = decomp.Inflate(chunk, 0, (int)Math.Min(chunk.Length, length - output.Length));
                    if (inflated <= 0) break;
                    output.Write(chunk, 0, inflated);
                }
                data = output.ToArray();
            }
            else 
                data = ReadBlock(reader, length);

            if (data.Length < 1) return false;
            uint offset = 0;
            uint rect_size = GetUBits(data, offset, 5);
            // The first five bits give the bit width of each of the four rectangle values. This
            // checks that those bits, rounded up to whole bytes, plus four bytes for frame rate
            // and frame count, fit in the data. For a width of 15 that is 65 bits, or 9 bytes, so
            // 13 bytes are needed.
            if ((5 + 4 * rect_size + 7) / 8 + 4 > (uint)data.Length) return false;
            offset += 5;
            uint XMin = GetUBits(data, offset, rect_size);
            offset += rect_size;
            uint XMax = GetUBits(data, offset, rect_size);
            offset += rect_size;
            uint YMin = GetUBits(data, offset, rect_size);
            offset += rect_size;
            uint YMax = GetUBits(data, offset, rect_size);
            offset += rect_size;
            double width = Convert.ToDouble(XMax - XMin);
            double height = Convert.ToDouble(YMax - YMin);
            // A zero width gives Infinity or NaN rather than an exception. For a stage of 8000 by
            // 6000 the stored text is 0.75, formatted in the current culture.
            double ratio = height / width;
            m_aspectratio = ratio.ToString();
            int bufferoffset = (int)offset / 8;
            // The rectangle ends mid-byte unless its bits are a multiple of eight, so reading
            // resumes at the next whole byte; 65 bits gives byte 9.
            if (offset % 8 > 0) bufferoffset++;
            uint frameRate = BitConverter.ToUInt16(data, bufferoffset);
            bufferoffset += 2;
            uint frameCount = BitConverter.ToUInt16(data, bufferoffset);
            bufferoffset += 2;

            /*
            SWFtag Encoding:

            SWFTag = TagCodeAndLength Data

            TagCodeAndLength = 16 bits, first 10 bits are TagCode, last 6 bits are length
            -if length is 0x3f then there are 32 bits after the TagCode and TagCodeAndLength segment that
             tell the length

            Data = <length> bytes of data depicted by TagCode
             */
            ushort TagCodeAndLength = 0;
            // Each pass needs at least the two-byte tag header. Running out of data ends the walk,
            // and the method still returns true.
            while (bufferoffset + 2 <= data.Length) 
            {
                //Get the flags
                TagCodeAndLength = BitConverter.ToUInt16(data, bufferoffset);
                bufferoffset += 2;
                //Get the length of the data block
                uint dataLength = (uint)(TagCodeAndLength & 0x3f);
                if (dataLength == 0x3f) 
                {
                    if (bufferoffset + 4 > data.Length) break;
                    dataLength = BitConverter.ToUInt32(data, bufferoffset);
                    bufferoffset += 4;
                }
                // A block that claims more bytes than remain ends the walk rather than reading
                // past the buffer.
                if (dataLength > (uint)(data.Length - bufferoffset)) break;
                //Get the tag
                TagCodeAndLength >>= 6;
                ushort TagCode = TagCodeAndLength;
                switch (TagCode) 
                {
                    case 667:
                        //if we found the metadata, store it in the variable and return
                        m_metadata = Encoding.ASCII.GetString(data, bufferoffset, (int)dataLength);
                        return true;
                    default:
                        bufferoffset += (int)dataLength;
                        break;
                }
            }

            // This is reached when no tag 667 exists, so true only means the header parsed;
            // metadata keeps its earlier value.
            return true;
        }

        /// <summary>
        /// Reads up to count bytes in chunks, returning fewer if the stream ends first.
        /// </summary>
        static byte[] ReadBlock(BinaryReader reader, int count)
        {
            MemoryStream buffer = new MemoryStream();
            byte[] chunk = new byte[8192];
            while (buffer.Length < count)
            {
                int read = reader.Read(chunk, 0, (int)Math.Min(chunk.Length, count - buffer.Length));
                if (read <= 0) break;
                buffer.Write(chunk, 0, read);
            }
            return buffer.ToArray();
        }

        /// <summary>
        /// Reads nbits bits starting at bit index, taking the most significant bit of each byte
        /// first, into an unsigned value. For example, a first byte of 0x78 read at index 0 with
        /// five bits gives 01111, which is 15.
        /// </summary>
        uint GetUBits(byte[] bits, uint index, uint nbits)
        {
            uint value = 0;
            while (nbits-- > 0)
            {
                uint i = index / 8;
                uint j = index % 8;
                uint v = ((uint)(bits[i] >> (7 - (int)j))) & 1;
                value <<= 1;
                value |= v;
                ++index;
            }
            return value;
        }

        public String metadata
        {
            get
            {
                return m_metadata;
            }
            set
            {
                m_metadata = value;
            }
        }

        public String aspectratio
        {
            get
            {
                return m_aspectratio;
            }
            set
            {
                m_aspectratio = value;
            }
        }
    }
}
