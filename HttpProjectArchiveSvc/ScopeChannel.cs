/*
 * Describes one scope channel: its parameter tag, its display settings and its value range. The
 * class is marked serializable, while the change event is excluded from serialization. Most
 * setters raise ChannelChanged. Index is the exception, and it drives the one-based ChannelNo and
 * the default name. UpdateChannel sets every field at once and raises the event a single time.
 */
using System;
using System.Windows.Media;

using ProjectArchiveSvc;


namespace HttpProjectArchiveSvc
{
    [Serializable]
    public class ScopeChannel : IScopeChannel3
    {
        /// <summary>
        /// Defaults: auto scale on, a line width of 1 and a range from 0 to 10.
        /// </summary>
        private bool autoScale = true;
        private string name;
        private string units;
        /// <summary>
        /// The color is kept as its string form and parsed back to a Color on each read.
        /// </summary>
        private string colorString;
        private uint lineWidth = 1;
        private double max = 10;
        private double min;
        private uint parameterTag;
        private string parameterType;
        private uint index;

        /// <summary>
        /// The field target puts NonSerialized on the event's backing delegate, so subscribers are
        /// not serialized with the channel.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler ChannelChanged;

        #region --- Public properties ---

        public bool AutoScale
        {
            get { return this.autoScale; }
            set
            {
                this.autoScale = value;
                if (this.ChannelChanged != null)
                    this.ChannelChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// One-based number derived from Index; Index 0 gives 1.
        /// </summary>
        public uint ChannelNo
        {
            get { return Index + 1; }
        }

        public Color Color
        {
            get { return (Color)ColorConverter.ConvertFromString(this.colorString); }
            set
            {
                this.colorString = value.ToString();
                if (this.ChannelChanged != null)
                    this.ChannelChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Set silently, with no ChannelChanged, when the channel collections are renumbered.
        /// </summary>
        public uint Index
        {
            get { return index; }
            set { index = value; }
        }

        public uint LineWidth
        {
            get { return this.lineWidth; }
            set
            {
                this.lineWidth = value;
                if (this.ChannelChanged != null)
                    this.ChannelChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// A value below Min is ignored without raising the event. With the defaults (0 to 10),
        /// setting Max to -1 leaves it at 10.
        /// </summary>
        public double Max
        {
            get { return this.max; }
            set
            {
                if (value >= min)
                {
                    this.max = value;
                    if (this.ChannelChanged != null)
                        this.ChannelChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// A value above Max is ignored. To move the range from 0–10 to 20–30, set Max to 30 first,
        /// then Min to 20; the other order drops the Min change.
        /// </summary>
        public double Min
        {
            get { return this.min; }
            set
            {
                if (value <= max)
                {
                    this.min = value;
                    if (this.ChannelChanged != null)
                        this.ChannelChanged(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// An empty name, or "invalid tag" in any letter case, is replaced and stored as "Channel
        /// N" from the current ChannelNo. Index 2 gives "Channel 3". The stored name does not
        /// follow later index changes, and the getter raises no event.
        /// </summary>
        public string Name
        {
            get
            {
                if (String.IsNullOrEmpty(this.name))
                {
                    this.name = "Channel " + this.ChannelNo.ToString();
                }
                else if (this.name.ToLower() == "invalid tag")
                    this.name = "Channel " + this.ChannelNo.ToString();
                return this.name;
            }
            set
            {
                this.name = value;
                if (this.ChannelChanged != null)
                    this.ChannelChanged(this, new EventArgs());
            }
        }

        public uint ParameterTag
        {
            get { return this.parameterTag; }
            set
            {
                this.parameterTag = value;
                if (this.ChannelChanged != null)
                    this.ChannelChanged(this, new EventArgs());
            }
        }

        public string ParameterType
        {
            get { return this.parameterType; }
            set
            {
                this.parameterType = value;
                if (this.ChannelChanged != null)
                    this.ChannelChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Plain property; it raises no change event.
        /// </summary>
        public string ParentDriveName { get; set; }

        public string Units
        {
            get { return this.units; }
            set
            {
                this.units = value;
                if (this.ChannelChanged != null)
                    this.ChannelChanged(this, new EventArgs());
            }
        }

        #endregion

        #region --- Public methods ---

        public ScopeChannel() { }
        public override string ToString()
        {
            // With the defaults at Index 2 this gives "3 : 0 Channel 3".
            return this.ChannelNo.ToString() + " : " + this.ParameterTag.ToString() + " " + this.Name;
        }

        /// <summary>
        /// Writes the fields directly, so listeners get one ChannelChanged instead of one per
        /// value. Max and min are checked against each other, not against the current range, and
        /// are both kept unchanged if max is below min. The name is stored as given and normalized
        /// only when read.
        /// </summary>
        public void UpdateChannel(uint parameterTag, string name, string units, Color color, bool autoScale, double max, double min, string parameterType, uint lineWidth)
        {
            this.parameterTag = parameterTag;
            this.name = name;
            this.units = units;
            this.colorString = color.ToString();
            this.autoScale = autoScale;
            if (max >= min)
            {
                this.max = max;
                this.min = min;
            }
            this.parameterType = parameterType;
            this.lineWidth = lineWidth;

            if (this.ChannelChanged != null)
                this.ChannelChanged(this, new EventArgs());
        }

        #endregion
    }
}
