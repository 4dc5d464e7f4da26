/*
 * Finds the largest integer id that a regular expression pulls out of a set of names. One Regex is
 * built from the pattern and options, and each name is matched in turn. The id is read from the
 * first group, or from the whole match if the pattern has no group, and the highest id is kept.
 * Bad input and any exception from building or running the pattern are logged through CLog and
 * give -1, the same value as when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SystemCore
{
    // 正则表达式操作类.
    public static class CRegex
    {
        // 在名称集中按匹配模式查找最大名称序号: 模式的第一个分组(无分组时为整个匹配)是序号的数字部分.
        // 名称集或模式无效, 或没有名称匹配出序号时返回-1.
        public static int GetMaxNameId(IEnumerable<string> names, string matchPattern, RegexOptions options)
        {
            if (names == null || string.IsNullOrEmpty(matchPattern)) {
                CLog.Error("Invalid names or matchPattern for GetMaxNameId().");
                return -1;
            }

            try {
                Regex regex = new Regex(matchPattern, options);
                // Starting at -1 lets any parsed id of zero or more win, and leaves -1 as the
                // result when no name yields a number.
                int maxNameId = -1;
                foreach (string name in names) {
                    // A null entry is matched as an empty string instead of throwing.
                    Match match = regex.Match(name ?? string.Empty);
                    if (!match.Success) {
                        continue;
                    }

                    // 取序号文本, 不是数字的匹配不参与比较.
                    string idText = match.Groups.Count > 1 ? match.Groups[1].Value : match.Value;
                    int nameId = 0;
                    // With names log3.txt and log12.txt and the pattern ^log(\d+)\.txt$, the texts
                    // "3" and "12" parse and 12 is kept; group text too large for int fails
                    // TryParse and is skipped.
                    if (int.TryParse(idText, out nameId) && nameId > maxNameId) {
                        maxNameId = nameId;
                    }
                }
                return maxNameId;
            }
            catch (Exception ex) {
                CLog.Error("Get max name id failed by {0}.", ex, matchPattern);
                return -1;
            }
        }
    }
}
