using System;
using System.Collections.ObjectModel;
using System.IO;
using RFID_Aplikacja_Administratora_Osiedle_Like.Models;

// Makes the image of a card for one entry of each object in Working_DataBase.xml, writes its
// object entry codes into a tag's EPC[6..45] and prints what the card recognition says of it.
database DB = new database(Path.Combine(AppContext.BaseDirectory, "Working_DataBase.xml"));
byte[] tid = { 0xE2, 0x80, 0x11, 0x05, 0x20, 0x00, 0x74, 0x3A, 0x51, 0x0C, 0x09, 0x6F, 0x00, 0x00, 0x00, 0x00 };

ObservableCollection<Selected_object_entry_item> selected = new ObservableCollection<Selected_object_entry_item>();
foreach (string key in DB.Get_All_Keys())
{
    ushort number = Convert.ToUInt16(Rfid_tag.Rfid_get_object_number_from_object_key(key), 16);
    selected.Add(new Selected_object_entry_item
    {
        Object_item = new Object_item { Number = number, ObjectKey = key },
        Entry_number = (selected.Count + 1).ToString()
    });
}

RFID_tagToBurn_image image = new RFID_tagToBurn_image();
image.SetObjectEntryCodes(selected, tid);

Rfid_tag tag = new Rfid_tag();
tag.Tid = tid;
byte[] epc = tag.Epc;
Array.Copy(image.ObjectEntryCode, 0, epc, 6, image.ObjectEntryCode.Length);
tag.Epc = epc;

Console.WriteLine($"IsTheCardKnown: {Rfid_tag.IsTheCardKnown(tag, DB)}");
var (object_ids, entry_numbers, keys, nip) = Rfid_tag.Analyse_card(tag, DB);
for (int i = 0; i < object_ids.Length; i++)
{
    Console.WriteLine($"slot {i + 1}: object {object_ids[i]}, entry {entry_numbers[i]}, key {keys[i] ?? "-"}");
}
Console.WriteLine($"NIP: {Convert.ToHexString(nip)}");
