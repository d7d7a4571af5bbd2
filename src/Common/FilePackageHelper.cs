/*
 * Writes and reads package files that put a text header of "Key: value" lines in front of raw
 * content bytes. PackageFile writes the header in UTF-8 and then the content. ParsePackageFile
 * reads the whole file, decodes header lines one at a time up to the empty line, and accepts the
 * file only if the byte count after that line equals Length. Of the header keys, only Type, HwInfo
 * and Length are read back. Both methods catch every exception and report it only as Success =
 * false.
 */
using System;
using System.IO;
using System.Text;
using PritaLia.Model;

namespace PritaLia.Common
{
    /// <summary>
    /// 文件打包/解包（.fw固件包、.conf配置包）
    /// A package is a plain text header of "Key: value" lines, an empty line, then the content:
    /// PritaLia Package / Type / HwInfo / Version / Remark / Length.
    /// </summary>
    public static class FilePackageHelper
    {
        private const string Mark = "PritaLia Package";

        public class PackageData
        {
            public FileType FileType { get; set; }
            public string HwInfo { get; set; }
            public byte[] ContentBytes { get; set; }
        }

        public class PackageResult
        {
            public bool Success { get; set; }
            public PackageData Data { get; set; }
        }

        /// <summary>
        /// 打包文件。remark为备注，可为null。
        /// </summary>
        public static PackageResult PackageFile(byte[] content, string filePath, FileType type, string hwInfo, string fwVersion, string remark)
        {
            try
            {
                // A null content is written as a header with "Length: 0" followed by no content
                // bytes.
                content = content ?? new byte[0];
                // Newlines in Remark become spaces, because a newline would end the header line
                // early. The Type line holds the enum name, such as "Firmware", which Enum.Parse
                // reads back.
                string header = Mark + "\n"
                    + "Type: " + type + "\n"
                    + "HwInfo: " + hwInfo + "\n"
                    + "Version: " + fwVersion + "\n"
                    + "Remark: " + (remark ?? "").Replace("\n", " ") + "\n"
                    + "Length: " + content.Length + "\n\n";
                // FileMode.Create replaces any file that already exists at filePath.
                using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                {
                    byte[] headerBytes = Encoding.UTF8.GetBytes(header);
                    stream.Write(headerBytes, 0, headerBytes.Length);
                    stream.Write(content, 0, content.Length);
                }
                return new PackageResult { Success = true };
            }
            catch (Exception)
            {
                // Path, access and I/O errors all end here with Success = false and Data left
                // null.
                return new PackageResult { Success = false };
            }
        }

        /// <summary>
        /// 解析打包文件；文件不存在或不是打包文件时Success为false。
        /// </summary>
        public static PackageResult ParsePackageFile(string path)
        {
            try
            {
                byte[] bytes = File.ReadAllBytes(path);
                var data = new PackageData();
                // -1 means no Length line was seen, so the check after the loop rejects the file.
                int length = -1;
                int start = 0;
                bool isPackage = false;
                //逐行读取头部，直到空行
                while (true)
                {
                    // If there is no '\n' before the empty line, the header never ends and the
                    // file is rejected.
                    int end = Array.IndexOf(bytes, (byte)'\n', start);
                    if (end < 0)
                    {
                        return new PackageResult { Success = false };
                    }
                    string line = Encoding.UTF8.GetString(bytes, start, end - start);
                    start = end + 1;
                    // The empty line ends the header, and start now points at the first content
                    // byte.
                    if (line.Length == 0) break;
                    if (line == Mark) { isPackage = true; continue; }
                    int index = line.IndexOf(':');
                    // Key lines are accepted only after the Mark line. A line with no colon, or
                    // one that starts with a colon, rejects the file.
                    if (!isPackage || index <= 0) return new PackageResult { Success = false };
                    string key = line.Substring(0, index).Trim();
                    // The split is at the first colon, so a value may itself contain colons.
                    string value = line.Substring(index + 1).Trim();
                    // Enum.Parse throws on an unknown type name and Convert.ToInt32 throws on a
                    // non-number; both end in the catch. Version, Remark and any other keys are
                    // ignored.
                    if (key == "Type") data.FileType = (FileType)Enum.Parse(typeof(FileType), value);
                    else if (key == "HwInfo") data.HwInfo = value;
                    else if (key == "Length") length = Convert.ToInt32(value);
                }
                // Example: with a 60-byte header and a 160-byte file, start is 60 and 160 - 60 =
                // 100, so Length must be 100. Trailing or missing bytes reject the file.
                if (!isPackage || length < 0 || bytes.Length - start != length)
                {
                    return new PackageResult { Success = false };
                }
                // The bytes from start to start + length are taken with BytesUtil.CloneRange.
                data.ContentBytes = BytesUtil.CloneRange(bytes, start, length);
                return new PackageResult { Success = true, Data = data };
            }
            catch (Exception)
            {
                return new PackageResult { Success = false };
            }
        }
    }
}
