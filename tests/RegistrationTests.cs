/*
 * Tests check that registration keys yield their embedded date and are accepted only through a
 * hash match, that a rejected sign-up leaves no registration in the persistent Settings store, and
 * that each Settings type round-trips through that same store.
 */
using System;
using System.Drawing;
using FractalGenerator;
using Xunit;

public class RegistrationTests
{
    [Fact]
    public void KeysCarryADateAndAreCheckedByTheirHash()
    {
        Registration r = new Registration();
        // Day 2 and 5, month 1 and 2, year 0 and 9 at positions 1, 3, 5, 8, 10 and 12
        Assert.Equal(new DateTime(2009, 12, 25), r.GetDate("xcxxxbxxjxaxPx"));
        // Keys whose date characters do not form a valid date, or that are one character shorter,
        // fall back to 1 January 1970.
        Assert.Equal(new DateTime(1970, 1, 1), r.GetDate("xdxexaxxjxaxPx"));
        Assert.Equal(new DateTime(1970, 1, 1), r.GetDate("xcxxxbxxjxaxP"));

        Assert.Equal("169-153-62-54-71-6-129-106-186-62-37-113-120-80-194-108-156-208-216-157", r.GetHashCode("abc", false));
        Assert.True(r.MatchHashcode("23-131-155-46-176-250-51-213-112-10-38-23-53-41-200-84-159-58-144-51"));
        // A hash of arbitrary text is not among the accepted hashes.
        Assert.False(r.MatchHashcode(r.GetHashCode("abc", false)));
        Assert.False(r.ValidRegKey("short"));
        // A key that carries a readable date is still rejected.
        Assert.False(r.ValidRegKey("xcxxxbxxjxaxPx"));
    }

    [Fact]
    public void WrongRegistrationStoresNothing()
    {
        // Clears any earlier registration so the null checks at the end reflect only this test.
        Settings.Delete(new[] { Settings.KEY_REGISTRATIONNAME, Settings.KEY_REGISTRATIONKEY });
        using (FormSignUp form = new FormSignUp(Settings.LANGUAGE))
        {
            form.Naam = "Tester";
            form.Code = "xcxxxbxxjxaxPx";
            Assert.False(form.Store());
            // A blank name is rejected as well.
            form.Naam = " ";
            Assert.False(form.Store());
        }
        Assert.Null(Settings.GetObject(Settings.KEY_REGISTRATIONNAME));
        Assert.Null(Settings.GetObject(Settings.KEY_REGISTRATIONKEY));
    }

    [Fact]
    public void SettingsReadBackWhatWasWritten()
    {
        Settings.SetString("Test String", "text");
        Assert.Equal("text", Settings.GetString("Test String"));
        Settings.SetInt32("Test Int", -42);
        Assert.Equal(-42, Settings.GetInt32("Test Int"));
        Assert.Equal(7, Settings.GetInt32("Test Missing", 7));
        Settings.SetBoolean("Test Bool", true);
        Assert.True(Settings.GetBoolean("Test Bool"));
        Assert.False(Settings.GetBoolean("Test Missing", false));

        Settings.SetColor("Test Color", Color.FromArgb(100, 1, 2, 3));
        // Alpha is not kept: a colour stored with alpha 100 reads back as fully opaque (1, 2, 3).
        Assert.Equal(Color.FromArgb(1, 2, 3).ToArgb(), Settings.GetColor("Test Color", Color.Red).ToArgb());
        // A key holding a non-colour value yields the given default.
        Assert.Equal(Color.Red.ToArgb(), Settings.GetColor("Test String", Color.Red).ToArgb());

        Bitmap bm = MyImage.NewImage(3, 2, Color.Blue, 96, 96);
        bm.SetPixel(1, 1, Color.Yellow);
        Settings.SetImage("Test Image", bm);
        Bitmap read = (Bitmap)Settings.GetImage("Test Image");
        Assert.Equal(new Size(3, 2), read.Size);
        Assert.Equal(Color.Yellow.ToArgb(), read.GetPixel(1, 1).ToArgb());
        // Storing a null image leaves the key reading back as null.
        Settings.SetImage("Test Image", null);
        Assert.Null(Settings.GetImage("Test Image"));

        Settings.Delete("Test String");
        Assert.Null(Settings.GetString("Test String"));
    }
}
