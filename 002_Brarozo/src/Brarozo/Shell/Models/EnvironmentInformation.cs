/*
 * Gathers system, application and other environment details for a document and turns the parts
 * chosen for output into marked-up text. Each part has its own Include flags, and IsIncludedAny
 * and the text builders read those flags, so only flagged values reach the output. ToString joins
 * the system, application and other sections with blank-line markers. Merge copies a source's
 * system-information flags onto this instance and leaves the captured values unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using solreVan.Publishing.Contracts;

namespace Brarozo.Shell.Models {
    [DataContract(Namespace = "Brarozo.Shell.Models", Name = "Environment")]
    class EnvironmentInformation {
        /// <summary>
        /// All three parts are created here so that the flags can be read on a new instance.
        /// DataContractSerializer does not run this constructor, so a deserialized instance holds
        /// only what the XML supplies.
        /// </summary>
        public EnvironmentInformation() {
            this.SystemInformation = new SystemInformation();
            this.ApplicationInformations = new Collection<ApplicationInformation>();
            this.OtherInformation = new OtherInformation();
        }

        [DataMember]
        public SystemInformation SystemInformation { get; set; }

        [DataMember]
        public OtherInformation OtherInformation { get; set; }

        [DataMember]
        public Collection<ApplicationInformation> ApplicationInformations { get; set; }

        /// <summary>
        /// True when at least one part includes something. By De Morgan, the negated conjunction
        /// reads as system OR any application OR other.
        /// </summary>
        public bool IsIncludedAny {
            get {
                return !(!this.SystemInformation.IsIncludedAny && !this.ApplicationInformations.Any(ai => ai.IsIncludedAny) && !this.OtherInformation.IsIncludedAny);
            }
        }

        /// <summary>
        /// An empty section adds no text of its own. The blank-line separator after each step is
        /// appended whenever the builder already holds any text.
        /// </summary>
        public override string ToString() {
            var builder = new StringBuilder().Append(GetSystemInfoText(SystemInformation));
            if (builder.Length > 0) {
                builder.Append(Markers.NewLine + Markers.NewLine);
            }
            builder.Append(GetApplicationInfosText(ApplicationInformations));
            if (builder.Length > 0) {
                builder.Append(Markers.NewLine + Markers.NewLine);
            }
            builder.Append(GetOtherInfoText(OtherInformation));
            return builder.ToString();
        }

        /// <summary>
        /// Returns an empty string when nothing in the system part is included. Otherwise it writes
        /// a level-two heading, then one level-three entry per set flag, in a fixed order from the
        /// solreVan version to the user.
        /// </summary>
        public static string GetSystemInfoText(SystemInformation sys) {
            if (sys.IsIncludedAny) {
                // Every entry receives its arguments in the same order: the newline marker, the
                // heading marker, then the value, if there is one.
                StringBuilder builder = new StringBuilder()
                    .AppendFormat(Resources.OpenDocument.EnvironmentInformation.PROCESSED_SYSTEM_INFORMATION,
                            Markers.NewLine,
                            Markers.Heading2);

                if (sys.IncludeSolreVanVersion) {
                    builder.AppendFormat(Resources.OpenDocument.EnvironmentInformation.PROCESSED_SOLREVAN_VERSION_INFORMATION,
                        Markers.NewLine,
                        Markers.Heading3,
                        sys.solreVanVersion);
                }
                if (sys.IncludeOs) {
                    builder.AppendFormat(Resources.OpenDocument.EnvironmentInformation.PROCESSED_OS_INFORMATION,
                        Markers.NewLine,
                        Markers.Heading3,
                        sys.Os);
                }
                if (sys.IncludeIe) {
                    builder.AppendFormat(Resources.OpenDocument.EnvironmentInformation.PROCESSED_IE_INFORMATION,
                        Markers.NewLine,
                        Markers.Heading3,
                        sys.Ie);
                }
                if (sys.IncludeAdo) {
                    builder.AppendFormat(Resources.OpenDocument.EnvironmentInformation.PROCESSED_ADO_INFORMATION,
                        Markers.NewLine,
                        Markers.Heading3,
                        sys.Ado);
                }
                if (sys.IncludeCpu) {
                    builder.AppendFormat(Resources.OpenDocument.EnvironmentInformation.PROCESSED_CPU_INFORMATION,
                        Markers.NewLine,
                        Markers.Heading3,
                        sys.Cpu);
                }
                if (sys.IncludeRam) {
                    builder.AppendFormat(Resources.OpenDocument.EnvironmentInformation.PROCESSED_RAM_INFORMATION,
                        Markers.NewLine,
                        Markers.Heading3,
                        sys.Ram);
                }
                if (sys.IncludeAvailableRam) {
                    builder.AppendFormat(Resources.OpenDocument.EnvironmentInformation.PROCESSED_AVAILABLERAM_INFORMATION,
                        Markers.NewLine,
                        Markers.Heading3,
                        sys.AvailableRam);
                }
                if (sys.IncludeUser) {
                    builder.AppendFormat(Resources.OpenDocument.EnvironmentInformation.PROCESSED_USER_INFORMATION,
                        Markers.NewLine,
                        Markers.Heading3,
                        sys.User);
                }
                return builder.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// A null sequence yields an empty string. Only applications that include something are
        /// written, and each is numbered by its place among those: with A and C included and B not,
        /// A gets 1 and C gets 2.
        /// </summary>
        private static string GetApplicationInfosText(IEnumerable<ApplicationInformation> apps) {
            if (apps == null)
                return string.Empty;

            StringBuilder builder = new StringBuilder();
            int index = 1;
            foreach (ApplicationInformation app in apps.Where(a => a.IsIncludedAny)) {
                // A newline marker separates each application block from the one before it. No
                // marker comes before the first block.
                if (index > 1) {
                    builder.Append(Markers.NewLine);
                }
                // index++ passes the current number and then advances, so the next included
                // application gets the next number.
                builder.AppendFormat(Resources.OpenDocument.EnvironmentInformation.PROCESSED_APPLICATION_INFORMATION,
                    Markers.Heading2,
                    index++,
                    app.Name);

                if (app.IncludeVersion) {
                    builder.AppendFormat(Resources.OpenDocument.EnvironmentInformation.PROCESSED_APPLICATION_VERSION_INFORMATION,
                        Markers.NewLine,
                        Markers.Heading3,
                        app.Version);
                }
                if (app.IncludePath) {
                    builder.AppendFormat(Resources.OpenDocument.EnvironmentInformation.PROCESSED_APPLICATION_PATH_INFORMATION,
                        Markers.NewLine,
                        Markers.Heading3,
                        app.Path);
                }
                if (app.IncludeFileVersion) {
                    builder.AppendFormat(Resources.OpenDocument.EnvironmentInformation.PROCESSED_APPLICATION_FILEVERSION_INFORMATION,
                        Markers.NewLine,
                        Markers.Heading3,
                        app.FileVersion);
                }
                if (app.IncludeFileSize) {
                    builder.AppendFormat(Resources.OpenDocument.EnvironmentInformation.PROCESSED_APPLICATION_FILESIZE_INFORMATION,
                        Markers.NewLine,
                        Markers.Heading3,
                        app.FileSize);
                }
                if (app.IncludeFileLastModified) {
                    builder.AppendFormat(Resources.OpenDocument.EnvironmentInformation.PROCESSED_APPLICATION_FILELASTMODIFIED_INFORMATION,
                        Markers.NewLine,
                        Markers.Heading3,
                        app.FileLastModified);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Returns text only when the other part includes something. The first format receives the
        /// heading marker and then the newline marker; the second receives the additional text and
        /// then the newline marker.
        /// </summary>
        public static string GetOtherInfoText(OtherInformation other) {
            if (other.IsIncludedAny) {
                StringBuilder builder = new StringBuilder()
                    .AppendFormat(Resources.OpenDocument.EnvironmentInformation.PROCESSED_OTHER_INFORMATION,
                                    Markers.Heading2,
                                    Markers.NewLine)
                    .AppendFormat(Resources.OpenDocument.EnvironmentInformation.PROCESSED_ADDITIONAL_INFORMATION,
                                    other.AdditionalInformation,
                                    Markers.NewLine);
                return builder.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Copies only the eight system-information Include flags from source. Values such as Os or
        /// Ram, the application entries and the other information stay as they are. Nothing changes
        /// when this instance's SystemInformation or the source is null.
        /// </summary>
        public void Merge(EnvironmentInformation source) {
            if (this.SystemInformation != null) {
                if (source != null) {
                    this.SystemInformation.IncludeAdo = source.SystemInformation.IncludeAdo;
                    this.SystemInformation.IncludeRam = source.SystemInformation.IncludeRam;
                    this.SystemInformation.IncludeAvailableRam = source.SystemInformation.IncludeAvailableRam;
                    this.SystemInformation.IncludeCpu = source.SystemInformation.IncludeCpu;
                    this.SystemInformation.IncludeIe = source.SystemInformation.IncludeIe;
                    this.SystemInformation.IncludeOs = source.SystemInformation.IncludeOs;
                    this.SystemInformation.IncludeSolreVanVersion = source.SystemInformation.IncludeSolreVanVersion;
                    this.SystemInformation.IncludeUser = source.SystemInformation.IncludeUser;
                }
            }
        }
    }
}
