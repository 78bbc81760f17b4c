/*
 * Prepares rows for display. ToFormattedPackageRow decodes a row's HTML-entity title and builds a
 * FormattedString from it, splitting the title around each case-insensitive match of the search
 * term so that each match gets its own bold, highlighted span. It also rewrites IconPath to a file
 * under the app data directory. ToFormattedPackageRows does this for a whole list, and each row is
 * changed in place and returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CombinedApp.Models
{
    public static class PackageRowExtensions
    {
        /// <summary>
        /// A null source makes the lifted comparison null &gt;= 0, which is false, so a null source
        /// returns false.
        /// </summary>
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            return source?.IndexOf(toCheck, comp) >= 0;
        }

        public static PackageRow ToFormattedPackageRow(this PackageRow model, string searchTerm)
        {
            try
            {
                int startIndex = 0;
                // The title is decoded as in the plain label below, so entities show as characters.
                var title = HttpUtility.HtmlDecode(model.Title);
                if (!string.IsNullOrEmpty(searchTerm) && title.Contains(searchTerm, StringComparison.OrdinalIgnoreCase))
                {
                    FormattedString fString = new FormattedString();
                    // Escaping makes the term match literally, and split pieces exclude the
                    // matches, so pieces and matches alternate; for example, title "Acute pain"
                    // with term "a" gives pieces "", "cute p" and "in".
                    var splitArray = Regex.Split(title, Regex.Escape(searchTerm), RegexOptions.IgnoreCase);

                    for (int i = 0; i < splitArray.Length; i++)
                    {
                        fString.Spans.Add(
                            new Span() { Text = splitArray[i] }
                        );
                        // startIndex tracks the position in the title, so each highlighted span
                        // takes its text from the title itself and keeps the title's case rather
                        // than the term's.
                        startIndex += splitArray[i].Length;

                        // A match sits only between two pieces, so none follows the last piece.
                        if (i < splitArray.Length - 1)
                        {
                            fString.Spans.Add(
                                new Span()
                                {
                                    Text = title.Substring(startIndex, searchTerm.Length),
                                    FontSize = 18,
                                    ForegroundColor = Color.DarkRed,
                                    BackgroundColor = Color.Khaki,
                                    FontAttributes = FontAttributes.Bold
                                }
                            );
                            startIndex += searchTerm.Length;
                        }
                    }
                    model.FormattedLabel = fString;

                }
                else
                {
                    // With no term or no match, the label is one plain span of the decoded title.
                    model.FormattedLabel = new FormattedString
                    {
                        Spans =
                    {
                        new Span()
                        {
                            Text = HttpUtility.HtmlDecode(model.Title)
                        }
                    }
                    };
                }

                if (!string.IsNullOrEmpty(model.IconPath))
                {
                    // Keeps what follows the last ".com/", or the whole path if there is none;
                    // Path.Combine returns an already rooted path unchanged.
                    var iconFile = model.IconPath.Split(new string[] { ".com/" }, StringSplitOptions.None).Last();
                    model.IconPath = Path.Combine(FileSystem.AppDataDirectory, iconFile);
                }

            }
            catch (Exception)
            {
            }

            // Any exception is caught, and the row is still returned with whatever was set before
            // the failure.
            return model;
        }

        /// <summary>
        /// The default empty term gives every row a plain label, and the new list holds the same
        /// row objects.
        /// </summary>
        public static List<PackageRow> ToFormattedPackageRows(this List<PackageRow> models, string searchTerm = "")
        {
            return models.Select(p => p.ToFormattedPackageRow(searchTerm)).ToList();
        }
    }
}
