/*
 * Checks that every language built from the embedded resources has non-empty text for each
 * LANG_INDEX value except None, that both CN and EN are present, and that MergeString joins two
 * strings with " & " in EN but directly in CN. The Load helper builds the list that both tests
 * share.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace MileVo.Tests
{
    public class LanguageTests
    {
        // Loads the embedded languages the same way Global.GetLanguages does.
        private static List<Language> Load()
        {
            List<Stream> streams;
            Language.GetLangResource(out streams);
            var langs = new List<Language>();
            foreach (var stream in streams)
            {
                using (stream)
                {
                    // The index passed is langs.Count before Add, so languages are numbered 0, 1,
                    // 2 in stream order. The stream is disposed as soon as this returns, so
                    // Language must read it inside its constructor.
                    langs.Add(new Language(stream, langs.Count));
                }
            }
            return langs;
        }

        [Fact]
        public void EveryLanguageHasTextForEveryIndex()
        {
            var langs = Load();
            Assert.Contains(langs, l => l.langKey == "CN");
            Assert.Contains(langs, l => l.langKey == "EN");
            foreach (var lang in langs)
            {
                foreach (LANG_INDEX id in Enum.GetValues(typeof(LANG_INDEX)))
                {
                    // None is excluded from the check, so it may have no text.
                    if (id == LANG_INDEX.None) continue;
                    Assert.False(string.IsNullOrEmpty(lang.GetString(id)), lang.langKey + " " + id);
                }
            }
        }

        [Fact]
        public void MergeStringJoinsOnlyInEnglish()
        {
            var langs = Load();
            var en = langs.Single(l => l.langKey == "EN");
            var cn = langs.Single(l => l.langKey == "CN");
            // EN expects the two strings joined by space, ampersand, space; CN below expects them
            // back to back with no separator.
            Assert.Equal(en.GetString(LANG_INDEX.Copy) + " & " + en.GetString(LANG_INDEX.Paste),
                en.MergeString(LANG_INDEX.Copy, LANG_INDEX.Paste));
            Assert.Equal(cn.GetString(LANG_INDEX.Copy) + cn.GetString(LANG_INDEX.Paste),
                cn.MergeString(LANG_INDEX.Copy, LANG_INDEX.Paste));
        }
    }
}
