/*
 * Sets which plays sit in which slots of an empire's play deck, as a list of slot index and play
 * name pairs. Bindings come either from a ready list or from an array indexed by slot. Each
 * binding is packed as an int slot index followed by a name string.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;

using Cyrotor;
using Cyrotor.Unity.Game.Orders;

#endregion

public class OrderUpdatePlayDeck : Order
{
    public static StaticString AuthenticationPath = "DepartmentOfDefense/OrderUpdatePlayDeck";

    public OrderUpdatePlayDeck(int empireIndex, List<PlayDeckSlotBindings> slotBindings) : base(empireIndex)
    {
        if (slotBindings == null)
        {
            // Null is rejected at once so Pack can always rely on a list.
            throw new ArgumentNullException("slotBindings");
        }
        this.SlotBindings = slotBindings;
    }

    private OrderUpdatePlayDeck(int empireIndex, string[] plays) : base(empireIndex)
    {
        this.SlotBindings = new List<PlayDeckSlotBindings>();

        for (int i = 0; i < plays.Length; i++)
        {
            var play = plays[i];
            // Empty or null entries are skipped while the array position stays the slot index: for
            // { "A", "", "B" } the bindings are (0, A) and (2, B).
            if (!string.IsNullOrEmpty(play))
            {
                var playDeckSlotBindings = new PlayDeckSlotBindings();
                playDeckSlotBindings.PlayName = play;
                playDeckSlotBindings.SlotIndex = i;
                this.SlotBindings.Add(playDeckSlotBindings);
            }
        }
    }

    public override StaticString Path
    {
        get
        {
            return OrderUpdatePlayDeck.AuthenticationPath;
        }
    }

    [Flow(Order.Control.Client)]
    public List<PlayDeckSlotBindings> SlotBindings { get; private set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);

        writer.Write(SlotBindings.Count);
        for (int i = 0; i < SlotBindings.Count; i++)
        {
            writer.Write(SlotBindings[i].SlotIndex);
            // A null play name is written as an empty string because BinaryWriter cannot write a
            // null string; Unpack turns the empty string back into null.
            string value = SlotBindings[i].PlayName != null ? SlotBindings[i].PlayName.ToString() : string.Empty;
            writer.Write(value);
        }
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);

        int count = reader.ReadInt32();
        // An existing list is cleared so the bindings from the stream replace its contents rather
        // than extend them.
        if (SlotBindings == null)
        {
            SlotBindings = new List<PlayDeckSlotBindings>(count);
        }
        else
        {
            SlotBindings.Clear();
        }

        for (int i = 0; i < count; i++)
        {
            int slotIndex = reader.ReadInt32();
            string text = reader.ReadString();

            // An empty name becomes a null StaticString, matching the empty-string encoding Pack
            // uses for a missing play.
            StaticString play = (StaticString)(!string.IsNullOrEmpty(text) ? text : null);
            SlotBindings.Add(new PlayDeckSlotBindings(slotIndex, play));
        }
    }

    public struct PlayDeckSlotBindings
    {
        public int SlotIndex;

        public StaticString PlayName;

        public PlayDeckSlotBindings(int slotIndex, StaticString playName)
        {
            SlotIndex = slotIndex;
            PlayName = playName;
        }
    }
}
