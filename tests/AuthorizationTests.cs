/*
 * Tests the tag authorization checks: the manufacturer check is bound to each tag's TID, installer
 * autorizations made from a master key guard all 19 code bytes in multi-key and single-key mode,
 * and a single key is recognized only by its own master key.
 */
using System;
using System.Linq;
using System.Text;
using RFID_Aplikacja_Administratora_Osiedle_Like.Models;
using Xunit;

// manufacturer and installer authorization
public class AuthorizationTests
{
    /// <summary>
    /// The TID is 16 consecutive bytes starting at seed, so tags made with different seeds never
    /// share a TID.
    /// </summary>
    private static Rfid_tag Tag(byte seed)
    {
        Rfid_tag tag = new Rfid_tag();
        tag.Tid = Enumerable.Range(seed, 16).Select(i => (byte)i).ToArray();
        return tag;
    }

    // a master key as issued: 17 plain bytes encrypted under the manufacturer key
    private static byte[] MasterKey(byte seed)
    {
        byte[] plain = Enumerable.Range(seed, 17).Select(i => (byte)(i * 7)).ToArray();
        return new Crypto_logic(new byte[16], Crypto_logic.GenerateIvFromSeed(new byte[1], 1)).Encrypt(plain);
    }

    /// <summary>
    /// Autorization goes to EPC bytes 6 to 8 and codes to bytes 9 to 27; the bank is edited as a
    /// copy and assigned back, since the Epc getter hands out a copy.
    /// </summary>
    private static void Write(Rfid_tag tag, byte[] autorization, byte[] codes)
    {
        byte[] epc = tag.Epc;
        Array.Copy(autorization, 0, epc, 6, 3);
        Array.Copy(codes, 0, epc, 9, 19);
        tag.Epc = epc;
    }

    [Fact]
    public void Manufacturer_autorization_passes_both_checks_for_its_own_TID_only()
    {
        Rfid_tag tag = Tag(1);
        byte[] autorization = Rfid_tag.Rfid_tag_Get_Brirazo_Autorization(tag);
        byte[] epc = tag.Epc;
        byte[] user = tag.User;
        Array.Copy(autorization, 0, epc, 0, 3);
        Array.Copy(autorization, 0, user, 21, 3);
        // The second tag gets the same EPC and User banks but another TID, so its failure shows
        // the autorization depends on the TID.
        Rfid_tag other = Tag(2);
        foreach (Rfid_tag t in new[] { tag, other })
        {
            t.Epc = epc;
            t.User = user;
        }

        Assert.True(Rfid_tag.Rfid_tag_is_created_by_brirazo(tag));
        Assert.True(Rfid_tag.Rfid_tag_is_created_by_brirazo_backup_check(tag));
        Assert.False(Rfid_tag.Rfid_tag_is_created_by_brirazo(other));
        Assert.False(Rfid_tag.Rfid_tag_is_created_by_brirazo_backup_check(other));
    }

    [Fact]
    public void Crc_generator_is_crc8_with_polynomial_0x31_and_seed_0xFF()
    {
        Assert.Equal(0xF7, Rfid_tag.Rfid_tag_crc_generator(Encoding.ASCII.GetBytes("123456789"), 9));
    }

    [Fact]
    public void Multi_key_autorization_passes_and_a_changed_code_fails()
    {
        Rfid_tag tag = Tag(3);
        byte[] master = MasterKey(1);
        byte[] codes = Enumerable.Range(40, 19).Select(i => (byte)i).ToArray();
        byte[] autorization = Rfid_tag.Generate_installer_autorization(tag, codes, master, true, null);
        Write(tag, autorization, codes);
        Assert.True(Rfid_tag.Rfid_tag_is_created_by_installer(tag, master));

        // Flipping only the lowest bit of the last code byte is enough to fail the check under the
        // unchanged autorization.
        codes[18] ^= 0x01;
        Write(tag, autorization, codes);
        Assert.False(Rfid_tag.Rfid_tag_is_created_by_installer(tag, master));
    }

    [Fact]
    public void Single_key_autorization_passes_when_every_slot_names_its_object()
    {
        Rfid_tag tag = Tag(5);
        byte[] master = MasterKey(1);
        // Eight 19-bit slots fill the 152 bits of the 19 code bytes; a used slot is the object
        // number shifted left 3 with the entry in the low 3 bits, 0x7FFFF marks an empty slot, and
        // the loop packs stream bit b, most significant first, from slot b/19 into byte b/8.
        uint[] slots = { 5 << 3 | 1, 5 << 3 | 2, 0x7FFFF, 0x7FFFF, 0x7FFFF, 0x7FFFF, 0x7FFFF, 0x7FFFF };
        byte[] codes = new byte[19];
        for (int bit = 0; bit < 152; bit++)
        {
            if (((slots[bit / 19] >> (18 - bit % 19)) & 1) != 0)
                codes[bit / 8] |= (byte)(0x80 >> (bit % 8));
        }
        byte[] single_key = Rfid_tag.Generate_SingleKey(master, 5);
        byte[] autorization = Rfid_tag.Generate_installer_autorization(tag, codes, master, false, single_key);
        Write(tag, autorization, codes);
        Assert.True(Rfid_tag.Rfid_tag_is_created_by_installer(tag, master));

        // another entry of the same object, under the old autorization
        codes[2] ^= 0x20;
        // The flip above is stream bit 18, the lowest bit of the first slot, so that slot now
        // names entry 0 of object 5.
        Write(tag, autorization, codes);
        Assert.False(Rfid_tag.Rfid_tag_is_created_by_installer(tag, master));

        // slot 1 names object 133, slot 2 object 5: no single key is tried
        codes[2] ^= 0x20;
        // Mask 0x80 of byte 1 is stream bit 8, worth 1024 in the first slot, which adds 128 to its
        // object number: 5 becomes 133.
        codes[1] ^= 0x80;
        Write(tag, Rfid_tag.Generate_installer_autorization(tag, codes, master, false, Rfid_tag.Generate_SingleKey(master, 133)), codes);
        Assert.False(Rfid_tag.Rfid_tag_is_created_by_installer(tag, master));
    }

    [Fact]
    public void Single_key_is_known_only_to_its_own_master_key()
    {
        byte[] master = MasterKey(1);
        Assert.True(Rfid_tag.Is_My_SingleKey(master, Rfid_tag.Generate_SingleKey(master, 7)));
        Assert.False(Rfid_tag.Is_My_SingleKey(master, Rfid_tag.Generate_SingleKey(MasterKey(2), 7)));
    }
}
