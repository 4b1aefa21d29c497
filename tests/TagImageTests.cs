/*
 * Tests the tag image that SetObjectEntryCodes builds from selected object entries and a TID, and
 * how a card holding that image is read back. The image's 40-byte entry code is copied into a
 * card's EPC. The card is then analysed against a working database written to a temp file in its
 * XmlSerializer form.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using RFID_Aplikacja_Administratora_Osiedle_Like.Models;
using Xunit;

// tag image to burn and card recognition
public class TagImageTests
{
    /// <summary>
    /// The one TID is passed to every image and set on every card.
    /// </summary>
    private static readonly byte[] Tid = Enumerable.Range(0x30, 16).Select(i => (byte)i).ToArray();
    private static readonly Object_item First = new Object_item { Number = 1, ObjectKey = "01005A3C9E17B2D48F6021C7E9A45B3D" };
    private static readonly Object_item Second = new Object_item { Number = 0x0302, ObjectKey = "0203C4187DE2396AB05F8E12D7A3694C" };

    private static RFID_tagToBurn_image Image(params Selected_object_entry_item[] entries)
    {
        RFID_tagToBurn_image image = new RFID_tagToBurn_image();
        image.SetObjectEntryCodes(new ObservableCollection<Selected_object_entry_item>(entries), Tid);
        return image;
    }

    /// <summary>
    /// Card layout: serial bytes 12 34 56 at EPC bytes 3 to 5, and the 40 entry-code bytes at 6 to
    /// 45.
    /// </summary>
    private static Rfid_tag Card(RFID_tagToBurn_image image)
    {
        Rfid_tag tag = new Rfid_tag();
        tag.Tid = Tid;
        byte[] epc = tag.Epc;
        epc[3] = 0x12; epc[4] = 0x34; epc[5] = 0x56;
        Array.Copy(image.ObjectEntryCode, 0, epc, 6, 40);
        tag.Epc = epc;
        return tag;
    }

    private static database Database(params Object_item[] objects)
    {
        string path = Path.GetTempFileName();
        using (FileStream stream = File.Create(path))
        {
            new XmlSerializer(typeof(List<Object_item>)).Serialize(stream, objects.ToList());
        }
        return new database(path);
    }

    [Fact]
    public void Image_holds_expiry_autorizations_entry_codes_and_description()
    {
        RFID_tagToBurn_image image = Image(
            new Selected_object_entry_item { Object_item = First, Entry_number = "3" },
            new Selected_object_entry_item { Object_item = Second, Entry_number = "4" });

        image.SetExpiryDate(new DateTime(2024, 1, 2, 0, 0, 0));
        Assert.Equal(new byte[] { 0x60, 0x00, 0x00 }, image.TimeToExpiry);

        image.SetDescription("ABCDEFGHIJKLMNOPQRSTUVWXYZ");
        // The 26 letters are cut to their first 24, stored as ASCII bytes.
        Assert.Equal("ABCDEFGHIJKLMNOPQRSTUVWX"u8.ToArray(), image.Description);

        // A 2-byte autorization is rejected with ArgumentException.
        Assert.Throws<ArgumentException>(() => image.SetBrirazoAutorization(new byte[2]));

        // Each entry takes 5 bytes with the object number low byte first: number 1 gives 01 00 at
        // byte 0, 0x0302 gives 02 03 at byte 5, and from byte 10 on the unused slots are all 0xFF.
        Assert.Equal(new byte[] { 0x01, 0x00 }, image.ObjectEntryCode[0..2]);
        Assert.Equal(new byte[] { 0x02, 0x03 }, image.ObjectEntryCode[5..7]);
        Assert.All(image.ObjectEntryCode[10..], b => Assert.Equal(0xFF, b));
    }

    [Fact]
    public void Card_is_recognized_against_the_keys_of_the_working_database()
    {
        Rfid_tag card = Card(Image(
            new Selected_object_entry_item { Object_item = First, Entry_number = "3" },
            new Selected_object_entry_item { Object_item = Second, Entry_number = "4" }));
        database DB = Database(First, Second);

        Assert.True(Rfid_tag.IsTheCardKnown(card, DB));
        var (object_ids, entry_numbers, keys, nip) = Rfid_tag.Analyse_card(card, DB);
        // The six unused slots come back as object 0xFFFF, entry 254 and a null key, and nip is
        // read from EPC bytes 3 to 5.
        Assert.Equal(new ushort[] { 1, 0x0302 }.Concat(Enumerable.Repeat((ushort)0xFFFF, 6)), object_ids);
        Assert.Equal(new byte[] { 3, 4 }.Concat(Enumerable.Repeat((byte)254, 6)), entry_numbers);
        Assert.Equal(new[] { First.ObjectKey, Second.ObjectKey }.Concat(new string[6]), keys);
        Assert.Equal(new byte[] { 0x12, 0x34, 0x56 }, nip);

        // A database whose object 1 has a different key does not know the card, so a matching
        // number alone is not enough.
        Assert.False(Rfid_tag.IsTheCardKnown(card, Database(new Object_item { Number = 1, ObjectKey = "01000000000000000000000000000000" })));
        Assert.False(Rfid_tag.Rfid_tag_is_empty(card));
        // A card made from an image with no entries counts as empty.
        Assert.True(Rfid_tag.Rfid_tag_is_empty(Card(Image())));
    }
}
