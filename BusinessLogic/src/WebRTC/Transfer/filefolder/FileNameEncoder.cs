/*
 * Swaps nine characters (`:`, `*`, `\`, `/`, `?`, `"`, `|`, `>`, `<`) for fixed six-character
 * tokens, and swaps the tokens back. The decode table is built by inverting the encode table in
 * the static constructor, so adding a pair to `EncodeMap` updates both directions.
 */
using PlatformAbstraction;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Threading.Channels;

namespace BusinessLogic.WebRTC.Transfer.filefolder
{
    public static class FileNameEncoder
    {
        private static readonly Dictionary<string, string> EncodeMap = new Dictionary<string, string>
            {
                {":", "_-ColN"},
                {"*", "_-StaR"},
                {@"\", "_-BslA"},
                {@"/", "_-FslA"},
                {"?", "_-QstN"},
                {@"""", "_-DbqT"},
                {"|", "_-PipE"},
                {">", "_-GteR"},
                {"<", "_-LesS"}
            };

        private static readonly Dictionary<string, string> DecodeMap = new Dictionary<string, string>();

        static FileNameEncoder()
        {
            // 创建 Decode 映射
            foreach (var pair in EncodeMap)
            {
                // This inversion works only while every token is distinct. Two equal tokens would
                // leave just one of them decodable.
                DecodeMap[pair.Value] = pair.Key;
            }
        }

        // 编码文件名
        public static string Encode(string fileName)
        {
            // Null or empty input is returned as is, for both Encode and Decode.
            if (string.IsNullOrEmpty(fileName))
                return fileName;

            // 使用字典进行字符替换，避免硬编码
            foreach (var pair in EncodeMap)
            {
                // Each pass replaces every occurrence of one character. For example, "a:b|c"
                // becomes "a_-ColNb_-PipEc".
                fileName = fileName.Replace(pair.Key, pair.Value);
            }

            return fileName;
        }

        // 解码文件名
        public static string Decode(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                return fileName;

            // 使用字典进行字符替换，避免硬编码
            foreach (var pair in DecodeMap)
            {
                // Any token text already in a name is also decoded. For example, "x_-PipE" becomes
                // "x|" even if it was never encoded.
                fileName = fileName.Replace(pair.Key, pair.Value);
            }

            return fileName;
        }
    }
}
