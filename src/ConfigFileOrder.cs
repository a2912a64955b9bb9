/*
 * Keeps the sections of the mod's config file in the order ModConfig.SectionOrder gives. Tick runs
 * at most once per two seconds of unscaled time and passes ModConfig.File and
 * ModConfig.SectionOrder to Apply. Apply compares the file's write time and length with the
 * fingerprint in _lastStamp and stops if they match. Otherwise it splits the text into a preamble
 * and header-led blocks, rebuilds the text with the listed sections first, writes it back, and
 * stores the new fingerprint so its own write is not treated as a change. Any exception ends the
 * pass silently.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using BepInEx.Configuration;
using UnityEngine;

namespace RollOfTheScout
{
    /// <summary>
    /// 把模组配置文件里各配置块的「显示顺序」调整为 <c>sectionOrder</c> 指定的顺序。
    /// ConfigFile 没有暴露调整分区顺序的公开 API；为保持数据完整，本类按「分区块」重排文本
    /// （原子移动整块，绝不打散重排单个键）。
    /// 由 <see cref="Tick"/> 在 Unity 生命周期里轻量轮询（每 2 秒检测一次文件时间戳 + 大小），
    /// 文件有变化时重新校正一次。
    /// </summary>
    internal static class ConfigFileOrder
    {
        /// <summary>按「文件时间戳 + 文件大小」缓存上一次处理时的指纹，未变化时不再重写文件。</summary>
        private static string _lastStamp;
        /// <summary>下一次允许轮询检查的 Unity 时间（每 2 秒一次，节省性能）。</summary>
        private static float _nextTick;

        /// <summary>
        /// 把 <paramref name="sectionOrder"/> 中列出的区块按该顺序排在最前面；
        /// 未列出的区块按原顺序追加到后面。
        /// </summary>
        internal static void Apply(ConfigFile config, IList<string> sectionOrder)
        {
            try
            {
                if (config == null)
                    return;
                string file = config.ConfigFilePath;
                if (string.IsNullOrEmpty(file) || !File.Exists(file))
                    return;

                // The stamp is stored before parsing, so a file whose parsing fails is not tried
                // again until its write time or length changes.
                string stamp = File.GetLastWriteTimeUtc(file).Ticks.ToString() + ":" + new FileInfo(file).Length.ToString();
                if (stamp == _lastStamp)
                    return;
                _lastStamp = stamp;

                string text = File.ReadAllText(file);
                // If any CRLF appears anywhere, the whole file is written back with CRLF;
                // otherwise with LF. Lines are split on LF after CRLF is folded, so mixed endings
                // come out uniform. The empty piece after the last newline is no line of its own:
                // every line is written back with its newline, so the file keeps its length.
                string nl = text.IndexOf("\r\n", StringComparison.Ordinal) >= 0 ? "\r\n" : "\n";
                string[] lines = text.Replace("\r\n", "\n").Split('\n');
                // For example, "[A]\nx\n" splits into "[A]", "x" and "". Dropping the last piece
                // leaves two lines, and writing each with "\n" gives back the same eight
                // characters.
                if (lines.Length > 1 && lines[lines.Length - 1].Length == 0)
                    Array.Resize(ref lines, lines.Length - 1);

                // 先把文件分成「分区块」：序言 + [分区] + [分区] + …
                List<string> preamble = new List<string>();
                List<KeyValuePair<string, List<string>>> blocks = new List<KeyValuePair<string, List<string>>>();
                List<string> cur = null;
                string curName = null;
                foreach (string line in lines)
                {
                    // Only a line whose very first character is "[" starts a block; indented
                    // brackets stay content. Every other line, including a comment written just
                    // above a header, belongs to the block before it and moves with that block.
                    if (line.StartsWith("[", StringComparison.Ordinal))
                    {
                        if (cur != null)
                            blocks.Add(new KeyValuePair<string, List<string>>(curName, cur));
                        // Surrounding spaces and every leading "[" and trailing "]" are stripped,
                        // so both "[General]  " and "[[General]]" give "General".
                        curName = line.Trim().TrimStart('[').TrimEnd(']');
                        cur = new List<string>();
                    }
                    else
                    {
                        if (cur == null)
                            preamble.Add(line);
                        else
                            cur.Add(line);
                    }
                }
                if (cur != null)
                    blocks.Add(new KeyValuePair<string, List<string>>(curName, cur));
                // A file with no header at all is left untouched.
                if (blocks.Count == 0)
                    return;

                bool[] used = new bool[blocks.Count];
                StringBuilder sb = new StringBuilder();
                foreach (string line in preamble)
                    sb.Append(line).Append(nl);
                if (sectionOrder != null)
                {
                    foreach (string name in sectionOrder)
                    {
                        if (string.IsNullOrEmpty(name))
                            continue;
                        // The inner loop does not stop at the first match, so every block sharing
                        // a name moves, in file order. A name repeated in sectionOrder finds only
                        // used blocks and adds nothing, and a name missing from the file is
                        // skipped. Names are compared ordinally and case-sensitively. Example:
                        // with blocks A, B, C and the order [C, A], the output is C, A, B.
                        for (int i = 0; i < blocks.Count; i++)
                        {
                            if (used[i])
                                continue;
                            if (blocks[i].Key != name)
                                continue;
                            used[i] = true;
                            AppendBlock(sb, blocks[i], nl);
                        }
                    }
                }
                // 其余区块保持原相对顺序
                for (int i = 0; i < blocks.Count; i++)
                {
                    if (used[i])
                        continue;
                    used[i] = true;
                    AppendBlock(sb, blocks[i], nl);
                }

                // The file is rewritten whenever its fingerprint changed, even if the order was
                // already right.
                File.WriteAllText(file, sb.ToString());
                // 写入会刷新文件时间戳——记下写入后的指纹，避免下次轮询又把同样的内容重写一遍
                try
                {
                    FileInfo fi = new FileInfo(file);
                    _lastStamp = fi.LastWriteTimeUtc.Ticks + ":" + fi.Length;
                }
                catch
                {
                }
            }
            catch
            {
                // 安全兜底：重排失败不能影响模组加载
            }
        }

        /// <summary>把一个「分区块」（[标题] 行 + 其内容）原样写进缓冲区。</summary>
        private static void AppendBlock(StringBuilder sb, KeyValuePair<string, List<string>> block, string nl)
        {
            // The header is rebuilt from the trimmed name, so any spacing or extra brackets on the
            // original header line are dropped.
            sb.Append('[').Append(block.Key).Append(']').Append(nl);
            foreach (string line in block.Value)
                sb.Append(line).Append(nl);
        }

        /// <summary>轮询入口：每 2 秒最多检查一次配置文件。</summary>
        internal static void Tick()
        {
            // Unscaled time keeps polling going while timeScale is zero. _nextTick starts at 0, so
            // the first call checks at once.
            if (Time.unscaledTime < _nextTick)
                return;
            _nextTick = Time.unscaledTime + 2f;
            Apply(ModConfig.File, ModConfig.SectionOrder);
        }
    }
}
