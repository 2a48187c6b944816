using System;
using System.Collections.Generic;

namespace NorsaVan
{
    /// <summary>
    /// base class to construct LCD pages.
    /// </summary>
    public class DisplayPage : IDisposable
    {
        /// <summary>
        /// Unique path name for LCD page
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// indicates if item is enabled.
        /// </summary>
        public bool Enabled { get; set; }
        /// <summary>
        /// indicates if item has been anchored.
        /// </summary>
        public bool Anchored { get; set; }
        /// <summary>
        /// if page is displayed
        /// </summary>
        protected bool Displayed;
        /// <summary>
        /// list of strings to display on LCD
        /// </summary>
        protected List<string> displayLines;
        /// <summary>
        /// Page to display on LCD
        /// </summary>
        /// <param name="name">unique path name for LCD page</param>
        /// <param name="lines">A list of strings represents lines to display on LCD</param>
        public DisplayPage(string name, string[] lines)
        {
            displayLines = new List<string>();
            Name = name;
            Displayed = false;
            Anchored = false;
            // SetLines runs last because the list must already exist; a null array throws here.
            SetLines(lines);
        }

        /// <summary>
        /// set displayLines with lines
        /// </summary>
        /// <param name="lines">A list of strings, each represets a line to be displayed on LCD</param>
        public virtual void SetLines(string[] lines)
        {
            for (int i = 0; i < lines.Length; i++)
            {
                // Lines are appended, so calling SetLines again adds to the old lines instead of
                // replacing them.
                displayLines.Add(lines[i]);
            }
        }

        /// <summary>
        /// Entry point: user clicks to browse.
        /// </summary>
        /// <returns>Enabled or not</returns>
        public virtual bool OnEnter()
        {
            if (Enabled)
            {
                Displayed = true;
                DisplayDefault();
            }
            // A disabled page returns false and draws nothing, so the caller can skip to another
            // page.
            return Enabled;
        }

        /// <summary>
        /// called when an alert is taken care of.
        /// </summary>
        public virtual void OnExit()
        {
            Displayed = false;
            return;
        }

        /// <summary>
        /// Implement IDisposable interface
        /// </summary>
        public virtual void Dispose()
        {
            return;
        }

        protected virtual void DisplayDefault()
        {
            DisplayController controller = DisplayController.GetInstance();
            List<string> lines = new List<string>();

            // Extra lines beyond the LCD row count are dropped; with 2 rows and 3 lines only the
            // first two are sent.
            for (int i = 0; i < displayLines.Count && i < controller.GetNumberOfRows(); i++)
            {
                lines.Add(displayLines[i]);
            }
            SendToController(lines);
        }

        /// <summary>
        /// Send a list of lines to display controller.
        /// </summary>
        /// <param name="lines">List of string to be displayed on LCD</param>
        protected virtual void SendToController(List<string> lines)
        {
            DisplayController controller = DisplayController.GetInstance();
            controller.SetTexts(lines);
        }
    }
}
