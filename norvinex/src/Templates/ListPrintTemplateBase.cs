/*
 * Base class for preprocessed Razor templates that turns a subclass's Execute into text. Generate
 * points the private writer at a target, runs Execute, then clears it, so the Write helpers work
 * only during that call. One instance therefore cannot render two outputs at once. Write
 * HTML-encodes values unless they are Action<TextWriter> delegates. WriteAttribute assembles an
 * attribute from value parts, dropping false or null ones.
 */
using System;
using System.IO;
using System.Net;

namespace norvinex.Templates  
{
    public abstract class ListPrintTemplateBase
    {
        /// <summary>
        /// Set only while Generate runs and null otherwise, so calling a Write helper outside
        /// Execute fails.
        /// </summary>
        private TextWriter __razor_writer;

        public abstract void Execute();

        public string GenerateString()
        {
            // GenerateString renders into an in-memory writer and returns the text; the writer is
            // disposed afterwards.
            using(var writer = new StringWriter())
            {
                Generate(writer);
                return writer.ToString();
            }
        }

        public void Generate(TextWriter writer)
        {
            __razor_writer = writer;
            Execute();
            // If Execute throws, this line is skipped and the writer stays assigned.
            __razor_writer = null;
        }

        /// <summary>
        /// Literal markup is written exactly as given, with no encoding.
        /// </summary>
        protected void WriteLiteral(string value) {
            __razor_writer.Write(value);
        }
        protected static void WriteLiteralTo(TextWriter writer, string value) {
            writer.Write(value);
        }

        protected void Write(object value) {
            WriteTo(__razor_writer, value);
        }
        protected static void WriteTo(TextWriter writer, object value) {
            // A null value writes nothing at all.
            if (value == null)
            {
                return;
            }

            // Delegates write straight to the writer, so nested template output is not encoded a
            // second time.
            var action = value as Action<TextWriter>;
            if (action != null)
            {
                action(writer);
            }
            else
            {
                // Other values are converted with ToString and encoded, e.g. "a < b" is written as
                // "a &lt; b".
                writer.Write(System.Net.WebUtility.HtmlEncode(value.ToString()));
            }
        }

        protected void WriteAttribute(string name, string prefix, string suffix, params System.Tuple<string, object, bool>[] values) {
            WriteAttributeTo(__razor_writer, name, prefix, suffix, values);
        }

        protected static void WriteAttributeTo(TextWriter writer, string name, string prefix, string suffix, params System.Tuple<string, object, bool>[] values)
        {
            // With no parts, the prefix and suffix are written back to back, e.g. ` class="` and
            // `"` give ` class=""`.
            if (values.Length == 0)
            {
                writer.Write(prefix);
                writer.Write(suffix);
                return;
            }

            bool first = true;
            bool havePrinted = false;
            for (int i = 0; i < values.Length; i++)
            {
                System.Tuple<string, object, bool> currTUple = values[i];
                string currAttributePrefix = currTUple.Item1;
                object currValue = currTUple.Item2;
                bool currIsLiteral = currTUple.Item3;

                if (currValue != null)
                {
                    // Get the value (or the Name value)
                    string toWrite;
                    // A true bool writes the attribute's own name as its value, and a false one
                    // skips the part entirely.
                    if (currValue is bool?)
                    {
                        if ((bool?)currValue == true)
                        {
                            toWrite = name;
                        }
                        else if ((bool?)currValue == false)
                        {
                            continue;
                        }
                        else
                        {
                            toWrite = currValue as string;
                        }
                    }
                    else
                    {
                        toWrite = currValue as string;
                    }

                    // The first written part gets the attribute prefix instead of its own.
                    // Example: parts (" ", "a") and (" ", "b") with prefix ` class="` give `
                    // class="a b`.
                    if (first)
                    {
                        writer.Write(prefix);
                        first = false;
                    }
                    else
                    {
                        writer.Write(currAttributePrefix);
                    }
                    
                    // Literal parts are written unencoded; others go through WriteTo and are
                    // HTML-encoded.
                    if (currIsLiteral)
                    {
                        writer.Write(toWrite ?? currValue);
                    }
                    else
                    {
                        WriteTo(writer, toWrite ?? currValue);
                    }

                    havePrinted = true;
                }
            }
            // If every part was null or false, nothing is written, not even the prefix, so the
            // attribute is left out of the output.
            if (havePrinted)
            {
                writer.Write(suffix);
            }

        }
    }
}
