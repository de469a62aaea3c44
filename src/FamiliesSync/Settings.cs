/*
 * Holds the per-user persisted settings and describes how the editable ones appear in a property
 * grid. Each property reads and writes the ApplicationSettingsBase indexer under a key equal to
 * its own name, and the settings infrastructure stores and reloads the values. When no stored
 * value exists, the default-value string is converted to the property's type. Browsable(false)
 * properties hold prompt flags, last-used names and hidden paths. The rest are grouped into
 * General and Media categories, ordered by index, and some are checked by validators, such as the
 * one that rejects an empty device selection.
 */
using System;
using System.Linq;
using System.ComponentModel;
using VisualHint.SmartPropertyGrid;
using System.Configuration;
using System.Drawing.Design;

namespace FamiliesSync
{
    /// <summary>
    /// The string keys passed to the indexer must match the property names exactly. The base class
    /// builds its list of settings from properties marked with a scope attribute, and an unknown
    /// key throws SettingsPropertyNotFoundException.
    /// </summary>
    public class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Flags lets the values combine bitwise: 1 | 2 = 3 means both device kinds, while 0 means
        /// none, which PropertyValidatorNoCheckInvalid reports as an error.
        /// </summary>
        [Flags]
        public enum DeviceType
        {
            iDevice = 1,
            Android = 2
        }

        /// <summary>
        /// Each member's number equals the pixel size in its name, with Auto as 0. The grid labels
        /// on MaxPictureResolution list the members in this same declaration order.
        /// </summary>
        public enum Resolution
        {
           Auto = 0, R240 = 240, R360 = 360, R480 = 480, R960 = 960, R1024 = 1024, R1280 = 1280
        }

        /// <summary>
        /// A per-user flag that starts as true for any user with no stored value. Like every
        /// Browsable(false) property here, it is kept out of the grid but is still saved and
        /// loaded.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        [Browsable(false)]
        public bool UpgradeRequired
        {
            get
            {
                // Unboxes the stored object; the default string "True" has already been converted
                // to a bool by the settings infrastructure.
                return ((bool)(this["UpgradeRequired"]));
            }
            set
            {
                this["UpgradeRequired"] = value;
            }
        }

        /// <summary>
        /// Defaults to an empty string rather than null, so readers see "" until a name has been
        /// assigned and saved.
        /// </summary>
        [DefaultSettingValue("")]
        [UserScopedSetting()]
        [Browsable(false)]
        public string TabName
        {
            get
            {
                return ((string)(this["TabName"]));
            }
            set
            {
                this["TabName"] = value;
            }
        }

        /// <summary>
        /// Starts false. Like the other hidden Skip flags below, it is a per-user boolean that
        /// keeps whatever value was last assigned and saved.
        /// </summary>
        [DefaultSettingValue("False")]
        [UserScopedSetting()]
        [Browsable(false)]
        public bool SkipChangeDefaultFolderPrompt
        {
            get
            {
                return ((bool)(this["SkipChangeDefaultFolderPrompt"]));
            }
            set
            {
                this["SkipChangeDefaultFolderPrompt"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        [Browsable(false)]
        public bool SkipBonjourWarning
        {
            get
            {
                return ((bool)(this["SkipBonjourWarning"]));
            }
            set
            {
                this["SkipBonjourWarning"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        [Browsable(false)]
        public bool SkipClickOnceWarning
        {
            get
            {
                return ((bool)(this["SkipClickOnceWarning"]));
            }
            set
            {
                this["SkipClickOnceWarning"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        [Browsable(false)]
        public bool SkipLegacy8Warning
        {
            get
            {
                return ((bool)(this["SkipLegacy8Warning"]));
            }
            set
            {
                this["SkipLegacy8Warning"] = value;
            }
        }


        /// <summary>
        /// Empty by default; the stored string is whatever was last assigned, with no format
        /// enforced by this class.
        /// </summary>
        [DefaultSettingValue("")]
        [UserScopedSetting()]
        [Browsable(false)]
        public string LastVersion
        {
            get
            {
                return ((string)(this["LastVersion"]));
            }
            set
            {
                this["LastVersion"] = value;
            }
        }

        /// <summary>
        /// Defaults to 0; the value is stored as given, with no range check here against whatever
        /// list it indexes.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("0")]
        [Browsable(false)]
        public int DefaultFilterIndex
        {
            get
            {
                return ((int)(this["DefaultFilterIndex"]));
            }
            set
            {
                this["DefaultFilterIndex"] = value;
            }
        }

        /// <summary>
        /// This and the two filename settings after it default to empty and are hidden. Each holds
        /// a name exactly as assigned, with no check here that the file exists.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("")]
        [Browsable(false)]
        public string LastSourceFamilyFilename
        {
            get
            {
                return ((string)(this["LastSourceFamilyFilename"]));
            }
            set
            {
                this["LastSourceFamilyFilename"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        [Browsable(false)]
        public string LastDestinationFamilyFilename
        {
            get
            {
                return ((string)(this["LastDestinationFamilyFilename"]));
            }
            set
            {
                this["LastDestinationFamilyFilename"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("")]
        [Browsable(false)]
        public string LastSQLiteFilename
        {
            get
            {
                return ((string)(this["LastSQLiteFilename"]));
            }
            set
            {
                this["LastSQLiteFilename"] = value;
            }
        }

        /// <summary>
        /// Starts false for a user with no stored value and is persisted alongside the last-used
        /// file names.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        [Browsable(false)]
        public bool LastReadOnly
        {
            get
            {
                return ((bool)(this["LastReadOnly"]));
            }
            set
            {
                this["LastReadOnly"] = value;
            }
        }

        /// <summary>
        /// Defaults to 0, meaning no device type is checked, which is exactly the value the
        /// attached validator flags. The two display labels pair in order with the flag values 1
        /// and 2, and the checkbox look and feel show one box per flag. The category order 1 puts
        /// General before Media (2), and SortedProperty(0) puts this row first within it.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("0")]
        [DisplayName("Device Types")]
        [Description("The device types to be synced")]
        [PropertyLook(typeof(PropertyCheckboxLook))]
        [PropertyValueDisplayedAs(new string[] {"iPhone, iPod Touch or iPad", "Android" })]
        [PropertyFeel("checkbox")]
        [SortedCategory("General", 1)]
        [PropertyValidator(typeof(PropertyValidatorNoCheckInvalid))]
        [SortedProperty(0)]
        public Settings.DeviceType DeviceTypes
        {
            get
            {
                // Casts the stored object back to the flags type; a combined value such as 3 comes
                // back with both flags set.
                return ((Settings.DeviceType)(this["DeviceTypes"]));
            }
            set
            {
                this["DeviceTypes"] = value;
            }
        }

        /// <summary>
        /// Edited through a file-path editor and shown second in General. PropertyId(900) gives the
        /// row a fixed grid identifier; only some properties here carry one.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("")]
        [DisplayName("Legacy 6/7 Installation Path")]
        [Description("Location of the Legacy 6 or 7 Installation folder (not required for Legacy 8 and later)")]
        [PropertyId(900)]
        [SortedCategory("General", 1)]
        [Editor(typeof(FilePathEditor), typeof(UITypeEditor))]
        [SortedProperty(1)]
        public string LegacyPath
        {
            get
            {
                return ((string)(this["LegacyPath"]));
            }
            set
            {
                this["LegacyPath"] = value;
            }
        }

        /// <summary>
        /// Browsable(false) keeps this out of the grid even though it has display, editor and
        /// ordering attributes. It is still saved per user.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("")]
        [DisplayName("Default Path for Family Files to Transfer to Device")]
        [Description("Default path containing family files which you wish to transfer to your device")]
        [Editor(typeof(FilePathEditor), typeof(UITypeEditor))]
        [Browsable(false)]
        [SortedCategory("General", 1)]
        [SortedProperty(2)]
        public string SourcePath
        {
            get
            {
                return ((string)(this["SourcePath"]));
            }
            set
            {
                this["SourcePath"] = value;
            }
        }

        /// <summary>
        /// Hidden in the same way as SourcePath, so its display and ordering attributes have no
        /// visible effect while Browsable(false) stays.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("")]
        [DisplayName("Default Path for Family Files Transferred from Device")]
        [Description("Default path to which to write family files transferred from your device")]
        [Editor(typeof(FilePathEditor), typeof(UITypeEditor))]
        [Browsable(false)]
        [SortedCategory("General", 1)]
        [SortedProperty(3)]
        public string DestinationPath
        {
            get
            {
                return ((string)(this["DestinationPath"]));
            }
            set
            {
                this["DestinationPath"] = value;
            }
        }

        /// <summary>
        /// Has sort position 4, but positions 2 and 3 belong to hidden properties. The visible
        /// General order is therefore DeviceTypes (0), LegacyPath (1), this (4), FilenameSuffix
        /// (5), then Tracing (12).
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("")]
        [DisplayName("Default Path for SQLite Files Transferred Independently")]
        [Description("Default path for SQLite files transferred to/from your device independently")]
        [Editor(typeof(FilePathEditor), typeof(UITypeEditor))]
        [SortedCategory("General", 1)]
        [SortedProperty(4)]
        public string SQLitePath
        {
            get
            {
                return ((string)(this["SQLitePath"]));
            }
            set
            {
                this["SQLitePath"] = value;
            }
        }

        /// <summary>
        /// The default keeps its leading space. If the suffix is appended directly, a file named
        /// "Tree" becomes "Tree from phone" rather than "Treefrom phone".
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue(" from phone")]
        [Description("Suffix to be appended to family filenames transferred from your device")]
        [DisplayName("Filename Suffix")]
        [SortedCategory("General", 1)]
        [SortedProperty(5)]
        public string FilenameSuffix
        {
            get
            {
                return ((string)(this["FilenameSuffix"]));
            }
            set
            {
                this["FilenameSuffix"] = value;
            }
        }

        /// <summary>
        /// SortedProperty(12) places this last in General. Gaps between order numbers are allowed
        /// because only their relative order counts.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        [Description("Log trace information for debugging")]
        [DisplayName("Enable Tracing")]
        [PropertyFeel("checkbox")]
        [PropertyLook(typeof(PropertyCheckboxLook))]
        [PropertyValueDisplayedAs(new string[] { "Yes", "No" })]
        [SortedCategory("General", 1)]
        [SortedProperty(12)]
        public bool Tracing
        {
            get
            {
                return ((bool)(this["Tracing"]));
            }
            set
            {
                this["Tracing"] = value;
            }
        }

        /// <summary>
        /// Hidden, so it keeps its default of true unless a stored value or code sets it otherwise.
        /// It still holds Media position 1, which makes CopyPictures the first visible Media row.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        [Description("Use separate table for media files.  If Yes, only one copy of each media file will be stored even if referenced several times.  This also needs to be set to Yes in order to support documents and audio files.")]
        [DisplayName("Separate Media Table")]
        [PropertyFeel("checkbox")]
        [PropertyLook(typeof(PropertyCheckboxLook))]
        [PropertyValueDisplayedAs(new string[] { "Yes", "No" })]
        [Browsable(false)]
        [SortedCategory("Media", 2)]
        [SortedProperty(1)]
        public bool SeparateMediaTable
        {
            get
            {
                return ((bool)(this["SeparateMediaTable"]));
            }
            set
            {
                this["SeparateMediaTable"] = value;
            }
        }

        /// <summary>
        /// The Yes/No labels with the checkbox look and feel turn this bool into a single labelled
        /// checkbox, the same pattern used by every Copy and Include flag.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("True")]
        [Description("Copy pictures to the device")]
        [DisplayName("Copy Pictures")]
        [PropertyFeel("checkbox")]
        [PropertyLook(typeof(PropertyCheckboxLook))]
        [PropertyValueDisplayedAs(new string[] { "Yes", "No" })]
        [SortedCategory("Media", 2)]
        [SortedProperty(2)]
        public bool CopyPictures
        {
            get
            {
                return ((bool)(this["CopyPictures"]));
            }
            set
            {
                this["CopyPictures"] = value;
            }
        }

        /// <summary>
        /// Default false; PropertyId(1000) starts the numbered identifiers used by several Media
        /// rows.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        [Description("Copy only preferred pictures to the device")]
        [DisplayName("Preferred pictures only")]
        [PropertyFeel("checkbox")]
        [PropertyLook(typeof(PropertyCheckboxLook))]
        [PropertyValueDisplayedAs(new string[] { "Yes", "No" })]
        [SortedCategory("Media", 2)]
        [SortedProperty(3)]
        [PropertyId(1000)]
        public bool CopyPreferredPicturesOnly
        {
            get
            {
                return ((bool)(this["CopyPreferredPicturesOnly"]));
            }
            set
            {
                this["CopyPreferredPicturesOnly"] = value;
            }
        }

        /// <summary>
        /// The default string "Auto" is parsed by enum name, giving 0. The seven display labels
        /// must stay in the same order as the seven Resolution members; reordering either list
        /// would make the shown label disagree with the stored value.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("Auto")]
        [Description("Maximum width or height of pictures in pixels.  Pictures will be resized according to this value for transfer to the device.  A higher value will result in a larger file size with a longer transfer time.  The default setting of Auto equates to 480 for iPhone/iPod Touch and 1024 for iPad (when using WiFi transfer) or 1024 in all other cases.")]
        [DisplayName("Maximum Picture Resolution ")]
        [PropertyValueDisplayedAs(new string[] { "Auto", "240", "360", "480", "960", "1024", "1280" })]
        [SortedCategory("Media", 2)]
        [SortedProperty(4)]
        [PropertyId(1001)]
        public Settings.Resolution MaxPictureResolution
        {
            get
            {
                // Casts the stored object back to the enum. For a named member other than Auto,
                // its numeric value is the pixel size in its name, for example R480 is 480.
                return ((Settings.Resolution)(this["MaxPictureResolution"]));
            }
            set
            {
                this["MaxPictureResolution"] = value;
            }
        }

        /// <summary>
        /// The document switch and its size limit carry the paired identifiers 1010 and 1011, and
        /// the audio pair carries 1020 and 1021. The video pair carries none.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        [Description("Copy document files to the device")]
        [DisplayName("Copy Documents")]
        [PropertyFeel("checkbox")]
        [PropertyLook(typeof(PropertyCheckboxLook))]
        [PropertyValueDisplayedAs(new string[] { "Yes", "No" })]
        [SortedCategory("Media", 2)]
        [SortedProperty(10)]
        [PropertyId(1010)]
        public bool CopyDocuments
        {
            get
            {
                return ((bool)(this["CopyDocuments"]));
            }
            set
            {
                this["CopyDocuments"] = value;
            }
        }

        /// <summary>
        /// The validator receives the bounds 1 and 20, so an up-down edit outside 1–20 is reported
        /// as invalid. The default of 5 lies inside that range.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("5")]
        [Description("The maximum document file size in megabytes")]
        [DisplayName("Maximum Document Size")]
        [PropertyFeel("editupdown")]
        [PropertyValidator(typeof(PropertyValidatorMinMax), 1, 20)]
        [SortedCategory("Media", 2)]
        [SortedProperty(11)]
        [PropertyId(1011)]
        public int MaxDocumentSize
        {
            get
            {
                return ((int)(this["MaxDocumentSize"]));
            }
            set
            {
                this["MaxDocumentSize"] = value;
            }
        }

        /// <summary>
        /// Default false, like the document and video switches, while the picture switches above
        /// default to true.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        [Description("Copy audio files to the device")]
        [DisplayName("Copy Audio")]
        [PropertyFeel("checkbox")]
        [PropertyLook(typeof(PropertyCheckboxLook))]
        [PropertyValueDisplayedAs(new string[] { "Yes", "No" })]
        [SortedCategory("Media", 2)]
        [SortedProperty(12)]
        [PropertyId(1020)]
        public bool CopyAudio
        {
            get
            {
                return ((bool)(this["CopyAudio"]));
            }
            set
            {
                this["CopyAudio"] = value;
            }
        }

        /// <summary>
        /// Same 1–20 bound and default of 5 as MaxDocumentSize, checked by the same validator type.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("5")]
        [Description("The maximum audio file size in megabytes")]
        [DisplayName("Maximum Audio Size")]
        [PropertyFeel("editupdown")]
        [PropertyValidator(typeof(PropertyValidatorMinMax), 1, 20)]
        [SortedCategory("Media", 2)]
        [SortedProperty(13)]
        [PropertyId(1021)]
        public int MaxAudioSize
        {
            get
            {
                return ((int)(this["MaxAudioSize"]));
            }
            set
            {
                this["MaxAudioSize"] = value;
            }
        }

        [UserScopedSetting()]
        [DefaultSettingValue("False")]
        [Description("Copy video files to the device")]
        [DisplayName("Copy Video")]
        [PropertyFeel("checkbox")]
        [PropertyLook(typeof(PropertyCheckboxLook))]
        [PropertyValueDisplayedAs(new string[] { "Yes", "No" })]
        [SortedCategory("Media", 2)]
        [SortedProperty(14)]
        public bool CopyVideo
        {
            get
            {
                return ((bool)(this["CopyVideo"]));
            }
            set
            {
                this["CopyVideo"] = value;
            }
        }

        /// <summary>
        /// Same 1–20 bound and default of 5 as the other size limits, but without a PropertyId.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("5")]
        [Description("The maximum video file size in megabytes")]
        [DisplayName("Maximum Video Size")]
        [PropertyFeel("editupdown")]
        [PropertyValidator(typeof(PropertyValidatorMinMax), 1, 20)]
        [SortedCategory("Media", 2)]
        [SortedProperty(15)]
        public int MaxVideoSize
        {
            get
            {
                return ((int)(this["MaxVideoSize"]));
            }
            set
            {
                this["MaxVideoSize"] = value;
            }
        }

        /// <summary>
        /// The default "true" is lowercase; bool parsing ignores case, so it yields true like the
        /// "True" defaults elsewhere.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("true")]
        [Description("Copy media files for individuals to the device")]
        [DisplayName("Include media for individuals")]
        [PropertyFeel("checkbox")]
        [PropertyLook(typeof(PropertyCheckboxLook))]
        [PropertyValueDisplayedAs(new string[] { "Yes", "No" })]
        [SortedCategory("Media", 2)]
        [SortedProperty(30)]
        [PropertyId(1091)]
        public bool CopyIndividualPictures
        {
            get
            {
                return ((bool)(this["CopyIndividualPictures"]));
            }
            set
            {
                this["CopyIndividualPictures"] = value;
            }
        }

        /// <summary>
        /// Positions 30–33 place the four include-media switches after all size limits, with
        /// identifiers 1091–1094 numbered in the same sequence.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("true")]
        [Description("Copy media files for events to the device")]
        [DisplayName("Include media for events")]
        [PropertyFeel("checkbox")]
        [PropertyLook(typeof(PropertyCheckboxLook))]
        [PropertyValueDisplayedAs(new string[] { "Yes", "No" })]
        [SortedCategory("Media", 2)]
        [SortedProperty(31)]
        [PropertyId(1092)]
        public bool CopyEventPictures
        {
            get
            {
                return ((bool)(this["CopyEventPictures"]));
            }
            set
            {
                this["CopyEventPictures"] = value;
            }
        }

        /// <summary>
        /// Defaults to true, as do the other three include-media switches.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("true")]
        [Description("Copy media files for sources to the device")]
        [DisplayName("Include media for sources")]
        [PropertyFeel("checkbox")]
        [PropertyLook(typeof(PropertyCheckboxLook))]
        [PropertyValueDisplayedAs(new string[] { "Yes", "No" })]
        [SortedCategory("Media", 2)]
        [SortedProperty(32)]
        [PropertyId(1093)]
        public bool CopySourcePictures
        {
            get
            {
                return ((bool)(this["CopySourcePictures"]));
            }
            set
            {
                this["CopySourcePictures"] = value;
            }
        }

        /// <summary>
        /// The last Media row by sort position (33); it defaults to true like the other
        /// include-media switches.
        /// </summary>
        [UserScopedSetting()]
        [DefaultSettingValue("true")]
        [Description("Copy media files for locations and addresses to the device")]
        [DisplayName("Include media for places")]
        [PropertyFeel("checkbox")]
        [PropertyLook(typeof(PropertyCheckboxLook))]
        [PropertyValueDisplayedAs(new string[] { "Yes", "No" })]
        [SortedCategory("Media", 2)]
        [SortedProperty(33)]
        [PropertyId(1094)]
        public bool CopyPlacePictures
        {
            get
            {
                return ((bool)(this["CopyPlacePictures"]));
            }
            set
            {
                this["CopyPlacePictures"] = value;
            }
        }
    }
}
