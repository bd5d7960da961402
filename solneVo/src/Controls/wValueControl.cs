/*
 * An integer value control with bounds, a step and an optional display mask. The arrow keys add or
 * subtract Step through AddValue, and digit keys type a value. Escape or Back removes the last
 * digit, or puts a one-character value into a cleared state that the mask shows as "???". Value
 * clamps its input and stores it through Text, which parses the string into mValue. AddValue
 * raises ValueChanged, and so does every key press; the Value setter alone does not.
 */
using System;
using System.Collections.Generic;
using solneVo.Controls;
using System.Windows.Forms;
using System.ComponentModel;
using solneVo.Drawing;
using System.Runtime.CompilerServices;

namespace solneVo.Controls
{
    [DesignTimeVisible(true)]
	public class wValueControl : wRLControl
	{
		// Fields
		private bool flValueNone;
        /// <summary>
        /// MaxValue starts at int.MaxValue and its setter never stores less than 1. MinValue starts
        /// at 0.
        /// </summary>
        private int maxValue = int.MaxValue;
		/// <summary>
		/// The stored number. Text parses into it and Value returns it.
		/// </summary>
		private int mValue;
		private int minValue;
		private int step = 1;
		
		private EventHandler valueChangedHandler;
		private string mask;

        // Constructor
		public wValueControl()
		{
			InitializeComponent();
		}

        private void InitializeComponent()
        {
            Mask = "";
            LeftKey += new EventHandler(ValueControlLeftKey);
            RightKey += new EventHandler(ValueControlRightKey);
            TouchKeyPress = false;
        }

        // Methods
		private void RecalcTouchFlowStep()
		{
            // Example: width 200 with a range of 0..100 gives 100. A range as wide as the control
            // or wider gives 1, so a still tap stays a tap.
            mTouchFlowStepX = Math.Max(this.Width - (maxValue - minValue), 1);
		}

        private void ValueControlRightKey(object sender, EventArgs e)
		{
			AddValue(step);
		}

        private void ValueControlLeftKey(object sender, EventArgs e)
		{
			AddValue(-step);
		}

		// Properties
		public int Step
		{
			get
			{
				return step;
			}
			set
			{
				step = value;
			}
		}

		public int Value
		{
			get
			{
                try { return mValue; }
                catch { return 0; }
			}
            set
            {
                // Any assignment ends the cleared state, so the mask shows the number again.
                flValueNone = false;
                if (value < minValue) value = minValue;
                if (value > maxValue) value = maxValue;
                // Clamped, then stored through Text, which parses it back into mValue. For
                // example, with MinValue 5, setting 3 stores 5.
                Text = value.ToString();
                Refresh();
            }
		}

		public override string Text
		{
			get
			{
                if (Mask != "")
                {
                    // For example, mask "Vol ###" with 42 shows "Vol 42", or "Vol ???" while
                    // cleared. An empty mask shows the bare number.
                    return Mask.Replace("###", flValueNone ? "???" : mValue.ToString());
                }
                return mValue.ToString();
			}
			set
			{
                try 
                {
                    // This path is not clamped to MinValue or MaxValue. A string that fails to
                    // convert falls back to MinValue through Value.
                    mValue = Convert.ToInt32(value);
                    base.Text = value;
                }
                catch
                {
                    Value = minValue;
                }
			}
		}

		public int MinValue
		{
			get
			{
				return minValue;
			}
			set
			{
				minValue = value;
				// Recomputed from the new range; MaxValue's setter does the same.
				RecalcTouchFlowStep();
			}
		}

		public int MaxValue
		{
			get
			{
				return maxValue;
			}
			set
			{
                if (value < 1) value = 1;
                maxValue = value;
				RecalcTouchFlowStep();
			}
		}

		public string Mask
		{
			get
			{
				return mask;
			}
			set
			{
				mask = value;
			}
		}

        // Methods
        private void AddValue(int inc)
        {
            // Bounds are checked before adding. With inc 0, as OnKeyDown passes, this only clamps
            // the value. The assignment also ends the cleared state.
            if (inc <= 0 && Value + inc <= MinValue)
                Value = MinValue; // zaporny skok mensi jak minValue
            else if (inc >= 0 && Value + inc >= MaxValue)
                Value = MaxValue; // kladny skok vetsi jak maxValue
            else // pridani
                Value = Value + inc;
            this.Invalidate();
            OnValueChanged();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            try
            {
                if (wControls.IsNumericKey(e.KeyCode))
                {
                    int digit = 0;
                    if (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9)
                    {
                        // Subtracting the key code of D0, or of NumPad0 below, yields the digit
                        // 0..9.
                        digit = e.KeyValue - (int)Keys.D0;
                    }
                    if (e.KeyCode >= Keys.NumPad0 && e.KeyCode <= Keys.NumPad9)
                    {
                        digit = e.KeyValue - (int)Keys.NumPad0;
                    }
                    // Zero resets the value instead of appending. Other digits append: 4 then 2
                    // gives 42; after the entry was cleared they start a new value. Past MaxValue
                    // the value stays at MaxValue.
                    if (digit == 0)
                    {
                        Value = digit;
                    }
                    else
                    {
                        Value = (int)Math.Min((flValueNone ? 0 : this.mValue) * 10L + digit, maxValue);
                    }
                }
                if (e.KeyCode == Keys.Escape || e.KeyCode == Keys.Back)
                {
                    e.Handled = true;
                    // A one-character value (0-9) only enters the cleared state and keeps mValue.
                    // Longer values lose their last character: 42 becomes 4, while -5 becomes "-",
                    // which fails to convert and gives MinValue.
                    if (this.mValue.ToString().Length < 2)
                    {
                        flValueNone = true;
                        this.Invalidate();
                        return;
                    }
                    Text = Value.ToString().Substring(0, Value.ToString().Length - 1);
                }
                // Reached for every key except an Escape or Back that clears, so nearly every key
                // press clamps the value and raises ValueChanged.
                AddValue(0);
            }
            catch
            {
                // Any exception in the key handling resets the value to MinValue.
                Value = minValue;
            }
        }

        protected virtual void OnValueChanged()
        {
            if (valueChangedHandler != null)
            {
                valueChangedHandler(this, new EventArgs());
            }
        }
        public event EventHandler ValueChanged
        {
            // Synchronized makes add and remove lock on the control instance, so concurrent
            // subscriptions cannot overwrite each other's combined delegate.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                valueChangedHandler = (EventHandler)Delegate.Combine(valueChangedHandler, value);
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                valueChangedHandler = (EventHandler)Delegate.Remove(valueChangedHandler, value);
            }
        }
	}
}
