/*
 * Tints its object with ScanColor or NormalColor, depending on whether the game window is in scan
 * view when Refresh is called; nothing here calls Refresh, so callers must. Awake picks the
 * target. With ranks configured and a first modifier set present, the TintColor items of that set
 * are rewritten at each listed rank. Otherwise every AgePrimitive on the same object is tinted
 * directly.
 */
namespace Cyrotor.Unity.Gui
{
    using System.Collections.Generic;
    using UnityEngine;

    public class ScanViewColorSwitcher : GuiBehaviour
    {
        public Color NormalColor;
        public Color ScanColor;
        public int[] AffectedModifierSetRanks;

        private AgeModifierSet modifierSet;
        private List<AgePrimitive> primitives = new List<AgePrimitive>();

        public void Refresh()
        {
            // Outside a game only an error is logged and no color changes.
            if (!global::Gui.GuiGameWindowServiceAvailable)
            {
                global::Gui.LogError("Not in game!");
            }
            else
            {
                Color color = global::Gui.GuiGameWindowService.IsInScanView ? this.ScanColor : this.NormalColor;
                if (this.modifierSet != null)
                {
                    for (int i = 0; i < this.modifierSet.ModifierItems.Length; i++)
                    {
                        AgeModifierItem item = this.modifierSet.ModifierItems[i];
                        // Only TintColor items are touched, and each listed rank of such an item
                        // receives the same color.
                        if (item.TargetPropertyName == "TintColor")
                        {
                            for (int k = 0; k < this.AffectedModifierSetRanks.Length; k++)
                            {
                                item.SetValue(this.AffectedModifierSetRanks[k], color);
                            }
                        }
                    }
                }
                else
                {
                    for (int j = 0; j < this.primitives.Count; j++)
                    {
                        this.primitives[j].TintColor = color;
                    }
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Cleared first so a repeated Awake does not list the same primitives twice.
            this.primitives.Clear();
            AgePrimitive[] primitiveArray = base.GetComponents<AgePrimitive>();
            foreach (AgePrimitive item in primitiveArray)
            {
                this.primitives.Add(item);
            }

            if (this.AffectedModifierSetRanks.Length > 0)
            {
                this.modifierSet = base.AgeTransform.AgeFirstModifierSet;
            }
        }
    }
}
