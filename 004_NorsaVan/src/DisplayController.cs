using System;
using System.Collections.Generic;
using WDHWLibDn;
using WdLcdDnApi;
using WDSoftwareServicesLib;

namespace NorsaVan
{
    /// <summary>
    /// Display Controller class, a singleton wrapper class around LCD Driver Reader.
    /// </summary>
    public class DisplayController : IDisposable
    {
        // singleton display controller holding the global instance of this class.
        private static DisplayController controller;

        /// <summary>
        /// A failed Initialize leaves rows at 0, so SetTexts then writes nothing while other calls
        /// still reach lcd.
        /// </summary>
        private DnLcd lcd=null;

        // lock over LCD display.
        private object lcdLock;
        // rows of lcd
        private int rows;

        // hardware handle
        IntPtr hw = IntPtr.Zero;

        public DisplayController()
        {
            lcdLock = new object();
            try
            {
                lcd = new DnLcd();
            }
            catch (SystemException e)
            {
                // Without a driver lcd stays null; every LCD call below checks for that.
                Log.Except(e.Message);
            }
            if (null == lcd || !lcd.Initialize())
            {
                // Unable to initialize LCD
                Log.Error("Failed to initialize LCD");
            }
            else
            {
                //To avoid potential out of range access from the lcdsvc, limit the rows to what the lcd supports
                rows = (int)lcd.GetRows();
            }

            // A separate hardware handle is used only for the backlight; a null handle makes
            // brightness calls do nothing.
            hw = WDHWLib.HWOpenHandle();
            if (hw == IntPtr.Zero)
            {
                // Unable to initialize HW lib
                Log.Error("Failed to create handle for hardware API");
            }
            return;
        }

        /// <summary>
        /// free all resources.
        /// </summary>
        public void Dispose()
        {
            lock (lcdLock)
            {
                if (null != lcd)
                {
                    lcd.Dispose();
                    lcd = null;
                }
            }
        }

        /// <summary>
        /// Returns the one and only instance (creating it if necessary) of the DisplayController.
        /// </summary>
        /// <returns>Singleton DisplayController instance.</returns>
        public static DisplayController GetInstance()
        {
            // No lock: two threads calling at once can each build a controller. A failed
            // constructor leaves null, and the next call tries again.
            if (controller == null)
            {
                try
                {
                    controller = new DisplayController();
                }
                catch (SystemException e)
                {
                    Log.Except(e.Message);
                }
            }
            return controller;
        }

        public int GetNumberOfRows()
        {
            return rows;
        }

        /// <summary>
        /// A wrapper around the DnLcdClear method. Clears any text on the LCD.
        /// </summary>
        public void Clear()
        {
            lock (lcdLock)
            {
                if (null != lcd)
                {
                    lcd.Clear();
                }
            }
        }

        /// <summary>
        /// A wrapper around the DnLcdSetText method. Sets the given strings onto the LCD display.
        /// </summary>
        /// <param name="strs">List of Strings containing the text to set into the LCD rows.</param>
        public void SetTexts(List<string> strs)
        {
            int i = 0;
            lock (lcdLock)
            {
                if (null != lcd)
                {
                    // Rows the caller does not fill are cleared, so shorter pages leave no old
                    // text behind.
                    for (i = 0; i < rows; i++ )
                    {
                        if (i < strs.Count)
                        {
                            lcd.SetText(i, strs[i]);
                        }
                        else
                        {
                            lcd.SetText(i, "");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A wrapper around the DnLcdSetText method. Sets the given string onto the LCD display.
        /// </summary>
        /// <param name="i">The index of the line to change.</param>
        /// <param name="str">The text to set into the LCD row.</param>
        public void SetText(int i, string str)
        {
            lock (lcdLock)
            {
                if (null != lcd)
                {
                    // The index is not checked against rows here.
                    lcd.SetText(i, str);
                }
            }
        }

        /// <summary>
        /// A wrapper around the HWSetLcdBacklit method. This method sets the back light 
        /// brightness (intensity) of the LCD display.
        /// </summary>
        /// <param name="brightness">The intensity of the back light.</param>
        public void SetLcdBackLightBrightness(byte brightness)
        {
            if (hw != IntPtr.Zero)
            {
                Log.Debug("SetLcdBackLightBrightness() " + brightness.ToString());
                WDHWLib.HWSetLcdBacklit(hw, brightness);
            }
        }
    }
}
