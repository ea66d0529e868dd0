/*
 * Guesses the text encoding of a file stream from its first bytes, falling back to the caller's
 * encoding or to GB2312. GetEncoding first looks for a UTF-16 byte order mark in up to four
 * leading bytes. It then reads the first 100 bytes and lets isUTF8 decide, and a UTF-8 result
 * overrides any earlier choice. The stream position is saved and restored, so a caller can detect
 * the encoding and then read from where it was.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using HtmlAgilityPack;
using System.Text;
using System.IO;
using System.IO.IsolatedStorage;
using Ic = ICSharpCode.SharpZipLib;
using Icu = ICSharpCode.SharpZipLib.Zip;
using Icz = ICSharpCode.SharpZipLib.GZip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Microsoft.Phone.Controls;
namespace text2
{
    public class Encod
    {
        #region 文件编码类型

        /*
         * BOM用z0 z1字符表示：如"FF FE" "EF BB BF"等
         */
        #region 文件编码类型字段
        /// <summary>
        /// 文件编码类型
        /// </summary>
        private static int iUtfBom = 0;
        #endregion

        #region 获取文件编码类型
        /// <summary>
        /// 获取待解析文件编码类型
        /// </summary>
        /// <param name="stream">文件流</param>
        /// <returns>编码类型</returns>
        public static Encoding GetEncoding(FileStream stream)
        {
            // With no BOM and a sample that is not UTF-8, this overload returns GB2312.
            return GetEncoding(stream, new Gb2312Encoding());
        }

        /// <summary>
        /// 获取待解析流编码类型
        /// </summary>
        /// <param name="stream">文件流</param>
        /// <param name="EGb">编码类型</param>
        /// <returns>编码类型</returns>
        public static Encoding GetEncoding(FileStream stream, Encoding EGb)
        {
            Encoding targetEncoding = EGb;


            // A null stream or one shorter than two bytes returns EGb unchanged, and the stream is
            // neither read nor repositioned.
            if (stream != null && stream.Length >= 2)
            {
                //保存文件流的前4个字节
                byte byte1 = 0;
                byte byte2 = 0;
                byte byte3 = 0;
                byte byte4 = 0;
                //保存当前Seek位置
                long origPos = stream.Position;
                stream.Seek(0, SeekOrigin.Begin);

                byte1 = Convert.ToByte(stream.ReadByte());
                byte2 = Convert.ToByte(stream.ReadByte());
                // Missing third and fourth bytes stay 0, so a two-byte file FF FE still matches
                // the little-endian check below.
                if (stream.Length >= 3)
                {
                    byte3 = Convert.ToByte(stream.ReadByte());
                }
                if (stream.Length >= 4)
                {
                    byte4 = Convert.ToByte(stream.ReadByte());
                }

                //根据文件流的前4个字节判断Encoding
                //Unicode {0xFF, 0xFE};
                //BE-Unicode {0xFE, 0xFF};
                //UTF8 = {0xEF, 0xBB, 0xBF};
                if (byte1 == 0xFE && byte2 == 0xFF)//UnicodeBe
                {
                    targetEncoding = Encoding.BigEndianUnicode;
                }
                // The byte3 != 0xFF test keeps FF FE FF out of this case. Example: FF FE 41 00
                // picks Encoding.Unicode, and isUTF8 then rejects the sample at its first byte,
                // because 0xFF passes none of its masks.
                if (byte1 == 0xFF && byte2 == 0xFE && byte3 != 0xFF)//Unicode
                {
                    targetEncoding = Encoding.Unicode;
                }

                stream.Seek(0, SeekOrigin.Begin);
                //以UTF8格式字符流读取文件内容
                byte[] bytes=new byte[100];
                // Read may fill fewer than 100 bytes. The rest of the buffer stays 0, and zero
                // bytes pass isUTF8 as one-byte characters, so only the bytes actually read can
                // reject UTF-8.
                stream.Read(bytes,0,bytes.Length);
                //判断字符串
                if (isUTF8(bytes))
                {
                    if (byte1 == 0xEF && byte2 == 0xBB && byte3 == 0xBF)
                    {
                        targetEncoding = Encoding.UTF8;
                        // iUtfBom is set to 3, the BOM length, only on this path; nothing in this
                        // class sets it back to 0.
                        iUtfBom = 3;
                    }
                    else
                    {
                        targetEncoding = Encoding.UTF8;
                    }
                }
                //最后回到原位置

               
                stream.Seek(origPos, SeekOrigin.Begin);
            }
            return targetEncoding;
        }
        private static bool isUTF8(byte[] abytes)
        {
            if (abytes.Length < 3)return false;
            int i, j, ucsLength;
                                i = 0;

            //判断前面的字符
            for (j = 0; j < 5; j++)
            {
                int u = abytes[i] & 0xFF;
                if ((u & 0xBF) != u)
                {
                    break;
                }
                i++;
            }

            //下一个字符
            while (i < abytes.Length)
            {
                //获取下一个字符
                int uc = abytes[i++] & 0xFF;
                // Each mask clears one bit, and the first mask that leaves uc unchanged gives the
                // number of continuation bytes expected. Example: E4 B8 AD fails 0x7F and 0xDF but
                // passes 0xEF, so two more bytes follow; B8 and AD both keep their value under
                // 0xBF.
                if ((uc & 0x7f) == uc)
                {
                    ucsLength = 0;
                }
                else if ((uc & 0xDF) == uc)
                {
                    ucsLength = 1;
                }
                else if ((uc & 0xEF) == uc)
                {
                    ucsLength = 2;
                }
                else if ((uc & 0xF7) == uc)
                {
                    ucsLength = 3;
                }
                else if ((uc & 0xFB) == uc)
                {
                    ucsLength = 4;
                }
                else if ((uc & 0xFD) == uc)
                {
                    ucsLength = 5;
                }
                else
                {
                    // Only 0xFE and 0xFF fail every mask, and either one ends the check as not
                    // UTF-8.
                    return false;
                }

                //判断余下的字符
                for (j = 0; j < ucsLength && i < abytes.Length; j++)
                {
                    uc = abytes[i++] & 0xFF;
                    if ((uc & 0xBF) != uc)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion
        #endregion
    }
}
