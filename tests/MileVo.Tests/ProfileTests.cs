/*
 * Tests ProfileParam and ProfileButtonParam behaviour. SetDefaultParam maps five buttons to mouse
 * buttons 1 to 5. CopyBtnsParam makes CompareBtnsParam true while the target keeps its own ID and
 * Name. Compare ignores Context, which CompareContext checks. A profile saved and reloaded through
 * XMLHelper keeps its ID, Name, buttons and Context. DefaultProfile builds each test's starting
 * profile.
 */
using System.IO;
using Xunit;

namespace MileVo.Tests
{
    public class ProfileTests
    {
        private static ProfileParam DefaultProfile(int id)
        {
            var profile = new ProfileParam(id);
            profile.SetDefaultParam();
            return profile;
        }

        [Fact]
        public void SetDefaultParamGivesEachButtonItsOwnMouseButton()
        {
            var profile = DefaultProfile(0);
            Assert.Equal(5, profile.buttonsParam.Count);
            byte[] buttons = { 1, 2, 3, 4, 5 }; // left, right, middle, backwardL, forwardL
            for (int i = 0; i < 5; i++)
            {
                // KeyId is one-based: list slot 0 has KeyId 1, slot 4 has KeyId 5.
                Assert.Equal(i + 1, profile.buttonsParam[i].KeyId);
                Assert.Equal((byte)Global.FUNCTION_ID.MouseButton, profile.buttonsParam[i].FunctionId);
                // Only the first of the five param bytes holds the mouse button code; the other
                // four stay zero.
                Assert.Equal(new byte[] { buttons[i], 0, 0, 0, 0 }, profile.buttonsParam[i].param);
            }
        }

        [Fact]
        public void CopyAndCompareSeeOneChangedButton()
        {
            var source = DefaultProfile(0);
            var copy = DefaultProfile(1);
            source.buttonsParam[3].FunctionId = (byte)Global.FUNCTION_ID.MediaKeys;
            source.buttonsParam[3].param[1] = 0xE2;
            // Both profiles start from the same defaults, so this mismatch comes only from the
            // edited function and param byte of button index 3.
            Assert.False(copy.CompareBtnsParam(source));

            copy.CopyBtnsParam(source);
            Assert.True(copy.CompareBtnsParam(source));
            // CopyBtnsParam copies buttons only: the copy keeps ID 1 and the name that
            // DefaultProfile(1) gives it, "Profile2".
            Assert.Equal(1, copy.ID);
            Assert.Equal("Profile2", copy.Name);
        }

        [Fact]
        public void CompareIgnoresContextWhileCompareContexSeesIt()
        {
            var a = new ProfileButtonParam(1, (byte)Global.FUNCTION_ID.text, new byte[5]) { Context = "hello" };
            var b = new ProfileButtonParam(1, (byte)Global.FUNCTION_ID.text, new byte[5]) { Context = "world" };
            Assert.True(a.Compare(b));
            // CompareContext takes a bare string, so it can be checked apart from the button
            // fields.
            Assert.False(a.CompareContext(b.Context));
            // A change to any one param byte, even the last, is enough to make Compare fail.
            b.param[4] = 1;
            Assert.False(a.Compare(b));
        }

        [Fact]
        public void ExportedProfileImportsUnchanged()
        {
            var profile = DefaultProfile(2);
            profile.Name = "Game";
            profile.buttonsParam[0].FunctionId = (byte)Global.FUNCTION_ID.CombineKey;
            profile.buttonsParam[0].param = new byte[] { 224, 6, 0, 0, 2 };
            profile.buttonsParam[4].FunctionId = (byte)Global.FUNCTION_ID.website;
            profile.buttonsParam[4].Context = "https://example.com/";
            string path = Path.GetTempFileName();
            try
            {
                XMLHelper.SaveObjAsXml(profile, path);
                var imported = XMLHelper.DecodeXML<ProfileParam>(path);
                Assert.Equal(2, imported.ID);
                Assert.Equal("Game", imported.Name);
                // The imported profile is compared against the in-memory original, so every field
                // CompareBtnsParam covers must survive the XML round trip.
                Assert.True(imported.CompareBtnsParam(profile));
                Assert.Equal(5, imported.buttonsParam.Count);
                Assert.Equal("https://example.com/", imported.buttonsParam[4].Context);
            }
            finally
            {
                // Runs in finally so the temp file is removed even when an assertion fails.
                File.Delete(path);
            }
        }
    }
}
