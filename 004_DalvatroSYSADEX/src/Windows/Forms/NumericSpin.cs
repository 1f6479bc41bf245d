/*
 * NumericUpDown that, on losing focus, commits the typed text clamped to Minimum and Maximum,
 * holding back ValueChanged while it assigns and then raising it once.
 */
using System;
using System.Windows.Forms;
#pragma warning disable 1591

namespace Dalvatro.SYSADEX.Windows.Forms
{
    [System.ComponentModel.ToolboxItem(true)]
    public class NumericSpin : NumericUpDown
    {
        private bool ibLockEvent = false;

        public NumericSpin()
        {
           
        }

        protected override void OnLeave(EventArgs e)
        {
            ibLockEvent = true;
             
            try
            {
                // Unparsable text makes Parse throw and the empty catch leaves Value unchanged.
                // Example: with range 0-10 and text "15", Value becomes 10.
                string value =  this.GetType().GetProperty("Text").GetValue(this, null).ToString();
                Decimal valueImg = Decimal.Parse(value);
                if (valueImg < this.Minimum)
                    valueImg=Minimum;
                if (valueImg > this.Maximum)
                    valueImg=Maximum;
                this.Value = valueImg;
            }
            catch { }
            finally
            {
                ibLockEvent = false;
                // Raised after every leave, even when Value did not change.
                this.OnValueChanged(EventArgs.Empty);
            }

            base.OnLeave(e);
        }

        protected override void OnValueChanged(EventArgs e)
        {

            if (!ibLockEvent)
                base.OnValueChanged(e); 
        }   

    }
}
