/*
 * Builds a panel of labelled text boxes for one address record (city, town, street, house number,
 * stairway, flat, floor, first and last name) plus a large add button, and gives callers ways to
 * fill, read, check and clear those boxes. The constructor stores the size and calls setPanel,
 * which places every control by computed coordinates. setPanel wires the button to mp.addNew_Click
 * and attaches a CustomTraversing, so pressing Enter moves focus through the boxes in TabIndex
 * order and calls mp.addNewAddress from the last one. Callers read single fields through the
 * properties, or call getAllValues, which checks the required fields and returns them as one array
 * or null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using storageUtils;
using storageUtils.Properties;
using System.Drawing;
using app_manageML.controlContext;
using AppContext = app_manageML.controlContext.AppContext;

namespace app_manageML.dataAndGUI
{
    /// <summary>
    /// manage region and addresses panel
    /// </summary>
    class InputAddrPanel : Panel
    { 
        private int width;
        private int height;

        private TextBox cityTB;
        private TextBox townTB;
        private TextBox streetNameTB;
        private TextBox streetNumTB;
        private TextBox stairwayTB;
        private TextBox floorNumTB;
        private TextBox flatNumTB;
        private TextBox firstNameTB;
        private TextBox lastNameTB;
        /// <summary>
        /// The three device boxes are created here, not in setPanel, and are never added to
        /// Controls. They are not shown, and reset, clearAllTFs and the Enter traversal never reach
        /// them; only setContent and the Device properties use them.
        /// </summary>
        private TextBox deviceIdTB = new TextBox();
        private TextBox deviceAddrTB = new TextBox();
        private TextBox deviceTypeTB = new TextBox();
        private Label cityLB;
        private Label townLB;
        private Label streetNameLB;
        private Label streetNumLB;
        private Label stairwayLB;
        private Label floorNumLB;
        private Label flatNumLB;
        private Label firstNameLB;
        private Label lastNameLB;
        private Label deviceIdLB;
        private Label deviceAddrLB;
        private Label deviceTypeLB;
        private Button addNewBT;
        private Button removeSelectedBT;
        private Button exportBT;


        /// <summary>
        /// Holds mp.addNewAddress; CustomTraversing calls it when Enter is pressed in the box with
        /// the highest TabIndex.
        /// </summary>
        protected OkBtPressedDelegate okBtPressedDelegateThis;
        /// <summary>
        /// All boxes exist once setPanel returns, so setContent, getAllValues and the properties
        /// can be called on any constructed panel.
        /// </summary>
        public InputAddrPanel(MainPanel mp, int width, int height)
        {
            this.width = width;
            this.height = height;
            setPanel(mp);
        }
        /// <summary>
        /// Takes floor before flat, while getAllValues returns flat before floor, so keep the two
        /// orders apart when passing arrays between them.
        /// </summary>
        public void setContent(string city, string town, string streetName,
        string streetNum, string stairwayNam, string floorNum,
        string flatNum, string firstName, string lastName,
        string devId, string devAddr, string devType)
        {
            // Suspending layout means the panel lays out once after all twelve assignments instead
            // of after each one.
            this.SuspendLayout();
            //details part.
            this.cityTB.Text = city;
            this.townTB.Text = town;
            this.streetNameTB.Text = streetName;
            this.streetNumTB.Text = streetNum;
            this.stairwayTB.Text = stairwayNam;
            this.floorNumTB.Text = floorNum;
            this.flatNumTB.Text = flatNum;
            this.firstNameTB.Text = firstName;
            this.lastNameTB.Text = lastName;
            this.deviceIdTB.Text = devId;
            this.deviceAddrTB.Text = devAddr;
            this.deviceTypeTB.Text = devType;
            this.ResumeLayout();
        }
        private void setPanel(MainPanel mp)
        {
            this.AutoScroll = true;
            this.Location = new Point(5, 5);
            this.AutoSize = true;
            //columns
            int locXOffset = 10;
            int locYOffset = 10;
            // Column pitch: a 110 px control plus 2 px gap, so columns start at x = 10, 122, 234,
            // 346, 458 and 570.
            int colOffsetOverall = 112;
            // Row y = locYOffset + rowNum * 15. The labels use rowNum 0, the
            // text boxes use 1, so each box sits 15 px below its label.
            int rowOverallHeight = 15;
            int colNum = 0;
            int rowNum = 0;
            int tabIndex = 0;
            //big fonts are problematic in ML; it needs special adaptation of the layouts
            int inputSize = 110;
            int labelSize = 110;
            int labelHeight = 15;
            //labels
            cityLB = new Label();
            cityLB.Width = labelSize;
            cityLB.Height = labelHeight;
            cityLB.Text = LangTags.City;
            cityLB.Location = new Point(locXOffset + colNum * colOffsetOverall, locYOffset + rowNum * rowOverallHeight);

            townLB = new Label();
            townLB.Width = labelSize;
            townLB.Height = labelHeight;
            townLB.Text = "Miejscowość";
            // Pre-increment moves colNum before it is used, so town lands in column 1 at (122, 10)
            // while city stayed in column 0.
            townLB.Location = new Point(locXOffset + ++colNum * colOffsetOverall, locYOffset + rowNum * rowOverallHeight);

            streetNameLB = new Label();
            streetNameLB.Width = labelSize;
            streetNameLB.Height = labelHeight;
            streetNameLB.Text = LangTags.Street;
            streetNameLB.Location = new Point(locXOffset + ++colNum * colOffsetOverall, locYOffset + rowNum * rowOverallHeight);

            streetNumLB = new Label();
            streetNumLB.Width = labelSize;
            streetNumLB.Height = labelHeight;
            streetNumLB.Text = LangTags.HouseNum;
            streetNumLB.Location = new Point(locXOffset + ++colNum * colOffsetOverall, locYOffset + rowNum * rowOverallHeight);

            stairwayLB = new Label();
            stairwayLB.Width = labelSize;
            stairwayLB.Height = labelHeight;
            stairwayLB.Text = "Nr klatki schodowej";
            stairwayLB.Location = new Point(locXOffset + ++colNum * colOffsetOverall, locYOffset + rowNum * rowOverallHeight);

            flatNumLB = new Label();
            flatNumLB.Width = labelSize;
            flatNumLB.Height = labelHeight;
            flatNumLB.Text = LangTags.FlatNumC;
            flatNumLB.Location = new Point(locXOffset + ++colNum * colOffsetOverall, locYOffset + rowNum * rowOverallHeight);

            floorNumLB = new Label();
            floorNumLB.Width = labelSize;
            floorNumLB.Height = labelHeight;
            floorNumLB.Text = LangTags.FloorNum;
            // Floor starts the second label row at (10, 45); its x is fixed at column 0 rather
            // than taken from colNum.
            floorNumLB.Location = new Point(locXOffset + 0 * colOffsetOverall, 45 + rowNum * rowOverallHeight);
            colNum = 0;
            // colNum is reset to 0 and the next two labels pre-increment it, so first and last
            // name go to columns 1 and 2: (122, 45) and (234, 45).
            locYOffset = 45;
            firstNameLB = new Label();
            firstNameLB.Width = labelSize;
            firstNameLB.Height = labelHeight;
            firstNameLB.Text = LangTags.FirstName;
            firstNameLB.Location = new Point(locXOffset + ++colNum * colOffsetOverall, locYOffset + rowNum * rowOverallHeight);

            lastNameLB = new Label();
            lastNameLB.Width = labelSize;
            lastNameLB.Height = labelHeight;
            lastNameLB.Text = LangTags.LastnameC;
            // The post-increment moves rowNum to 1 for everything below. It is why the
            // text boxes land at y = 25 and y = 60.
            lastNameLB.Location = new Point(locXOffset + ++colNum * colOffsetOverall, locYOffset + rowNum++ * rowOverallHeight);

            colNum = 0;
            // Restarting at column 0 and y 10 with rowNum now 1 puts the first box row at y = 25:
            // city at (10, 25) through flat at (570, 25).
            locYOffset = 10;

            cityTB = new TextBox();
            // TabIndex runs 0 to 8 in creation order: city, town, street, number, stairway, flat,
            // floor, first name, last name. CustomTraversing sorts by it, so changing these values
            // changes the Enter order and which box triggers the add.
            cityTB.TabIndex = tabIndex++;
            cityTB.Width = inputSize;
            cityTB.Text = "";
            cityTB.Location = new Point(locXOffset + colNum * colOffsetOverall, locYOffset + rowNum * rowOverallHeight);

            townTB = new TextBox();
            townTB.TabIndex = tabIndex++;
            townTB.Width = inputSize;
            townTB.Text = "";
            townTB.Location = new Point(locXOffset + ++colNum * colOffsetOverall, locYOffset + rowNum * rowOverallHeight);

            streetNameTB = new TextBox();
            streetNameTB.TabIndex = tabIndex++;
            streetNameTB.Width = inputSize;
            streetNameTB.Text = "";
            streetNameTB.Location = new Point(locXOffset + ++colNum * colOffsetOverall, locYOffset + rowNum * rowOverallHeight);

            streetNumTB = new TextBox();
            streetNumTB.TabIndex = tabIndex++;
            streetNumTB.Width = inputSize;
            streetNumTB.Text = "";
            streetNumTB.Location = new Point(locXOffset + ++colNum * colOffsetOverall, locYOffset + rowNum * rowOverallHeight);

            stairwayTB = new TextBox();
            stairwayTB.TabIndex = tabIndex++;
            stairwayTB.Width = inputSize;
            stairwayTB.Text = "";
            stairwayTB.Location = new Point(locXOffset + ++colNum * colOffsetOverall, locYOffset + rowNum * rowOverallHeight);

            flatNumTB = new TextBox();
            flatNumTB.TabIndex = tabIndex++;
            flatNumTB.Width = inputSize;
            flatNumTB.Text = "";
            flatNumTB.Location = new Point(locXOffset + ++colNum * colOffsetOverall, locYOffset + rowNum * rowOverallHeight);

            // Separate column counter for the second row, so colNum still holds 5 (the flat
            // column) for the button placement below.
            int secondRowColNum = 0;
            // With rowNum 1 the second box row sits at y = 60: floor (10, 60), first name (122,
            // 60), last name (234, 60).
            locYOffset = 45;

            floorNumTB = new TextBox();
            floorNumTB.TabIndex = tabIndex++;
            floorNumTB.Width = inputSize;
            floorNumTB.Text = "";
            floorNumTB.Location = new Point(locXOffset + secondRowColNum * colOffsetOverall, locYOffset + rowNum * rowOverallHeight);

            firstNameTB = new TextBox();
            firstNameTB.TabIndex = tabIndex++;
            firstNameTB.Width = inputSize;
            firstNameTB.Text = "";
            firstNameTB.Location = new Point(locXOffset + ++secondRowColNum * colOffsetOverall, locYOffset + rowNum * rowOverallHeight);

            lastNameTB = new TextBox();
            lastNameTB.TabIndex = tabIndex++;
            lastNameTB.Width = inputSize;
            lastNameTB.Text = "";
            lastNameTB.Location = new Point(locXOffset + ++secondRowColNum * colOffsetOverall, locYOffset + rowNum * rowOverallHeight);

            //przycisk dodawania
            locYOffset = 25;
            Font bigFont = new Font("", 14, System.Drawing.FontStyle.Regular);
            addNewBT = new Button();
            addNewBT.Text = LangTags.AddNew2;
            addNewBT.Size = new Size(150, 60);
            addNewBT.Font = bigFont;
            // colNum goes from 5 to 6, giving x = 15 + 6 * 112 = 687 and y = 25 + 1 * 15 -
            // 20 = 20, to the right of the first text-box row.
            addNewBT.Location = new Point(15 + (++colNum) * colOffsetOverall, locYOffset + rowNum * rowOverallHeight - 20);
            addNewBT.Click += mp.addNew_Click;
            addNewBT.BackColor = SystemColors.ButtonFace;
            addNewBT.Margin = new Padding(3);

            // Only the controls added here are children of the panel; the add order does not
            // affect Enter order, which comes from TabIndex.
            this.Controls.Add(cityLB);
            this.Controls.Add(townLB);
            this.Controls.Add(streetNameLB);
            this.Controls.Add(streetNumLB);
            this.Controls.Add(stairwayLB);
            this.Controls.Add(floorNumLB);
            this.Controls.Add(flatNumLB);
            this.Controls.Add(firstNameLB);
            this.Controls.Add(lastNameLB);
            this.Controls.Add(cityTB);
            this.Controls.Add(townTB);
            this.Controls.Add(streetNameTB);
            this.Controls.Add(streetNumTB);
            this.Controls.Add(stairwayTB);
            this.Controls.Add(floorNumTB);
            this.Controls.Add(flatNumTB);
            this.Controls.Add(firstNameTB);
            this.Controls.Add(lastNameTB);
            this.Controls.Add(addNewBT);

            this.okBtPressedDelegateThis = new OkBtPressedDelegate(mp.addNewAddress);
            // The KeyPress subscriptions made in the constructor reference ct, so it stays alive
            // with the boxes even though no field holds it.
            CustomTraversing ct = new CustomTraversing(okBtPressedDelegateThis, this.Controls);
        }
        #region Get recent values
        /// <summary>
        /// Each getter returns the box text as it is now, which can be the fill prompt that
        /// getAllValues wrote into an empty field.
        /// </summary>
        public string City
        {
            get { return cityTB.Text; }
        }
        public string Town
        {
            get { return townTB.Text; }
        }
        public string StreetName
        {
            get { return streetNameTB.Text; }
        }
        public string StreetNum
        {
            get { return streetNumTB.Text; }
        }
        public string StairwayName
        {
            get { return stairwayTB.Text; }
        }
        public string FloorNum
        {
            get { return floorNumTB.Text; }
        }
        public string FlatNum
        {
            get { return flatNumTB.Text; }
        }
        public string FirstName
        {
            get { return firstNameTB.Text; }
        }
        public string LastName
        {
            get { return lastNameTB.Text; }
        }
        public string DeviceId
        {
            get { return deviceIdTB.Text; }
        }
        public string DeviceAddr
        {
            get { return deviceAddrTB.Text; }
        }
        public string DeviceType
        {
            get { return deviceTypeTB.Text; }
        }
        #endregion

        /// <summary>
        /// Walks only direct children of the panel, so it clears the nine visible boxes and leaves
        /// the device boxes as they were.
        /// </summary>
        public void reset()
        {
            foreach (Control cont in this.Controls)
            {
                if (cont is TextBox)
                {
                    ((TextBox)cont).Text = "";
                }
            }
        }
        private void setNew()
        {

        }
        private void setExisting()
        {

        }
        /// <summary>
        /// Returns null if a required field was empty, and writes the fill prompt into that field
        /// so the user sees which field is missing; a field still holding the prompt counts as empty.
        /// </summary>
        public string[] getAllValues()
        {
            // Every check runs before the result is decided, so all missing required fields get
            // the prompt in one call, not just the first.
            bool formatGood = true;
            if (cityTB.Text == null || cityTB.Text == "" || cityTB.Text == AppContext.STR_FILL)
            {
                cityTB.Text = AppContext.STR_FILL;
                formatGood = false;
            }
            if (townTB.Text == null || townTB.Text == "" || townTB.Text == AppContext.STR_FILL)
            {
                townTB.Text = AppContext.STR_FILL;
                formatGood = false;
            }
            if (streetNameTB.Text == null || streetNameTB.Text == "" || streetNameTB.Text == AppContext.STR_FILL)
            {
                streetNameTB.Text = AppContext.STR_FILL;
                formatGood = false;
            }
            if (streetNumTB.Text == null || streetNumTB.Text == "" || streetNumTB.Text == AppContext.STR_FILL)
            {
                streetNumTB.Text = AppContext.STR_FILL;
                formatGood = false;
            }
            // Stairway is optional: an empty box is filled with "0" and passes, and that "0" stays
            // visible in the box.
            if (stairwayTB.Text == null || stairwayTB.Text == "")
            {
                stairwayTB.Text = "0";
            }
            // A leftover prompt from an earlier failed call is cleared first, so the prompt text
            // itself is never accepted as a last name.
            if (lastNameTB.Text == AppContext.STR_FILL)
                lastNameTB.Text = "";
            // Last name or flat number must be given. Example: last name empty, flat "3" passes;
            // both empty fails and the prompt goes into the last name box.
            if (lastNameTB.Text == "" && flatNumTB.Text == "")
            {
                lastNameTB.Text = AppContext.STR_FILL;
                formatGood = false;
            }
            if (formatGood)
            {
                // Order is city, town, street, number, stairway, flat, floor, first name, last
                // name, nine entries in total.
                return new string[] { cityTB.Text, townTB.Text, streetNameTB.Text, streetNumTB.Text, stairwayTB.Text, flatNumTB.Text, floorNumTB.Text, firstNameTB.Text, lastNameTB.Text };

            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Clears the nine visible boxes and then copies at most the first five entries, city
        /// through stairway; flat, floor and names stay empty.
        /// </summary>
        public void fillSemiAddr(string[] parameters)
        {
            cityTB.Text = "";
            townTB.Text = "";
            streetNameTB.Text = "";
            streetNumTB.Text = "";
            stairwayTB.Text = "";
            flatNumTB.Text = "";
            floorNumTB.Text = "";
            firstNameTB.Text = "";
            lastNameTB.Text = "";
            // A short or null array throws partway and the exception is swallowed, keeping what
            // was set. Example: three entries fill city, town and street, then index 3 throws and
            // number and stairway stay empty; null leaves all nine empty.
            try
            {
                cityTB.Text = parameters[0];
                townTB.Text = parameters[1];
                streetNameTB.Text = parameters[2];
                streetNumTB.Text = parameters[3];
                stairwayTB.Text = parameters[4];
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same effect as reset, tested with an as-cast instead of is; both touch only direct
        /// TextBox children.
        /// </summary>
        public void clearAllTFs()
        {
            foreach (Control cont in this.Controls)
            {
                if (cont as TextBox != null)
                {
                    cont.Text = "";
                }
            }
        }
        /// <summary>
        /// Moves focus to the next text box on Enter and calls the given delegate when Enter is
        /// pressed in the last box of the TabIndex order.
        /// </summary>
        protected class CustomTraversing
        {
            private OkBtPressedDelegate okBtPressedDelegate;
            private TextBox[] tbArray;
            private int count;

            /// <summary>
            /// setRules sorts the passed array in place, so the caller's array is reordered by
            /// TabIndex.
            /// </summary>
            public CustomTraversing(OkBtPressedDelegate okBtPressedDelegate, TextBox[] tbA)
            {
                this.okBtPressedDelegate = okBtPressedDelegate;
                this.setRules(tbA);
            }
            public CustomTraversing(OkBtPressedDelegate okBtPressedDelegate, Control.ControlCollection iCol)
            {
                this.okBtPressedDelegate = okBtPressedDelegate;
                // Collects only the TextBox children; labels and buttons in the collection are
                // skipped and never get a handler.
                var iter = iCol.GetEnumerator();
                List<TextBox> tbListA = new List<TextBox>();
                while (iter.MoveNext())
                {
                    var el = iter.Current;
                    if (el is TextBox)
                    {
                        tbListA.Add((TextBox)el);
                    }
                }
                tbArray = tbListA.ToArray();
                this.setRules(tbArray);
            }
            public void setRules(TextBox[] tbA)
            {
                // Sorting by TabIndex difference gives ascending order; with the panel's indexes 0
                // to 8 the result is city first and last name last.
                Array.Sort(tbA, delegate (TextBox tb1, TextBox tb2) { return tb1.TabIndex - tb2.TabIndex; });
                tbArray = tbA;
                count = tbArray.Length;
                foreach (TextBox tb in tbArray)
                {
                    // Each call adds another handler, so calling setRules twice for the same boxes
                    // makes one Enter press run the move or the delegate twice.
                    tb.KeyPress += tb_keyPress;
                }
            }
            /// <summary>
            /// Recomputed on every Enter press from the sender; it keeps no position between
            /// presses.
            /// </summary>
            int index;
            private void tb_keyPress(object obj, KeyPressEventArgs e)
            {
                // Character 13 is carriage return, which Enter produces; every other key passes
                // through untouched.
                if (e.KeyChar == 13)
                {
                    // Example with nine boxes: Enter in city (index 0) focuses town (index 1);
                    // Enter in last name (index 8) makes index + 1 equal count and runs the
                    // delegate.
                    index = Array.IndexOf(tbArray, obj, 0, count);
                    if (index + 1 == count)
                    {
                        // Focus stays in the last box after the delegate runs; moving it back is
                        // left to the delegate.
                        okBtPressedDelegate();
                    }
                    else if (obj as TextBox != null)
                    {
                        tbArray[index + 1].Focus();
                    }
                }
            }
            /// <summary>
            /// Focuses the box with the lowest TabIndex, which on this panel is city; an empty or
            /// unset array leaves focus unchanged.
            /// </summary>
            public void setFirstFocused()
            {
                if (tbArray != null && tbArray.Length > 0)
                {
                    tbArray[0].Focus();
                }
            }
        }
    }
}
