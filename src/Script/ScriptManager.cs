using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;
using Axiom.Core;
using IronPython.Hosting;
using Microsoft.Scripting;
using Microsoft.Scripting.Hosting;

namespace GameFramework.Script
{
    /// <summary>
    /// Reads XML scripts into ScriptTokens and creates the objects they name, writes objects back
    /// as XML, and runs the console's Python. A script file is a wrapper root element holding one
    /// element per object, named by its full class name; child elements are properties or nested
    /// objects, with no attributes. Files are found by name through the resource folders.
    /// </summary>
    class ScriptManager
    {
        #region Fields

        private static ScriptManager instance;

        private Dictionary<string, object> variables = new Dictionary<string, object>();

        private ScriptEngine engine;
        private ScriptScope scope;
        private MemoryStream output;

        #endregion
        #region Constructor

        internal ScriptManager()
        {
            if (instance == null)
            {
                instance = this;
            }
        }

        #endregion
        #region Properties

        public static ScriptManager Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Boxed values by name: the int layout sizes the GUI scripts use, and the console flags,
        /// which Python sees as the dictionary named Variables.
        /// </summary>
        public Dictionary<string, object> Variables
        {
            get
            {
                return variables;
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Reads the file and creates each object under its root element. An element's text loses
        /// the line breaks and indentation around it but keeps other spaces, so the console's
        /// prompt ">> " survives and text written by Generate reads back unchanged.
        /// </summary>
        public void Parse(string file)
        {
            XDocument document;
            using (Stream stream = ResourceManager.FindCommonResourceData(file))
            {
                document = XDocument.Load(stream);
            }

            Func<XElement, ScriptToken, ScriptToken> read = null;
            read = (element, parent) =>
            {
                StringBuilder text = new StringBuilder();
                foreach (XNode node in element.Nodes())
                {
                    if (node is XText)
                    {
                        text.Append(((XText)node).Value);
                    }
                }
                string value = text.ToString();
                string start = value.TrimStart();
                if (value.Substring(0, value.Length - start.Length).Contains('\n'))
                {
                    value = start;
                }
                string end = value.TrimEnd();
                if (value.Substring(end.Length).Contains('\n'))
                {
                    value = end;
                }

                ScriptToken token = new ScriptToken(element.Name.LocalName, value);
                token.Parent = parent;
                foreach (XElement child in element.Elements())
                {
                    token.Children.Add(read(child, token));
                }
                return token;
            };

            ScriptToken root = read(document.Root, null);
            foreach (ScriptToken token in root.Children)
            {
                CreateElement(token);
            }
        }

        /// <summary>
        /// Makes a new object of the class of this assembly that the token names and lets it parse
        /// the token.
        /// </summary>
        public ScriptElement CreateElement(ScriptToken token)
        {
            Type type = typeof(ScriptManager).Assembly.GetType(token.Name);
            if (type == null)
            {
                throw new Exception("'" + token.Name + "' is not a known script element class.");
            }

            ScriptElement element = (ScriptElement)Activator.CreateInstance(type, true);
            element.Parse(token);
            return element;
        }

        public void Generate(ScriptElement element, string file)
        {
            Generate(new List<ScriptElement> { element }, file);
        }

        /// <summary>
        /// Writes the elements' tokens under a wrapper root to the file that Parse reads under that
        /// name; false when no resource folder holds that file or it can't be written.
        /// </summary>
        public bool Generate(List<ScriptElement> elements, string file)
        {
            Func<ScriptToken, XElement> write = null;
            write = (token) =>
            {
                XElement element = new XElement(token.Name);
                if (!string.IsNullOrEmpty(token.Text))
                {
                    element.Add(new XText(token.Text));
                }
                foreach (ScriptToken child in token.Children)
                {
                    element.Add(write(child));
                }
                return element;
            };

            XElement root = new XElement("Script");
            foreach (ScriptElement element in elements)
            {
                ScriptToken token = element.Generate();
                if (token != null)
                {
                    root.Add(write(token));
                }
            }

            try
            {
                string path;
                using (FileStream stream = (FileStream)ResourceManager.FindCommonResourceData(file))
                {
                    path = stream.Name;
                }
                new XDocument(root).Save(path);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>
        /// Runs a .py file found through the resource folders, or else one typed line whose
        /// expression value is echoed. Returns what was printed, one line each, and the message of
        /// an error. All runs share one scope.
        /// </summary>
        public List<string> Evaluate(string code)
        {
            if (engine == null)
            {
                engine = Python.CreateEngine();
                output = new MemoryStream();
                engine.Runtime.IO.SetOutput(output, Encoding.UTF8);
                engine.Runtime.IO.SetErrorOutput(output, Encoding.UTF8);
                scope = engine.CreateScope();
                scope.SetVariable("Variables", variables);
            }

            string error = null;
            try
            {
                ScriptSource source;
                if (code.EndsWith(".py"))
                {
                    string path;
                    using (FileStream stream = (FileStream)ResourceManager.FindCommonResourceData(code))
                    {
                        path = stream.Name;
                    }
                    source = engine.CreateScriptSourceFromFile(path);
                }
                else
                {
                    source = engine.CreateScriptSourceFromString(code, SourceCodeKind.InteractiveCode);
                }
                source.Execute(scope);
            }
            catch (Exception e)
            {
                // The last line Python itself would print, e.g. "NameError: name 'x' is not
                // defined".
                string typeName;
                engine.GetService<ExceptionOperations>().GetExceptionMessage(e, out error, out typeName);
            }
            // Python's stdout holds back an unfinished line until flushed.
            object stdout = engine.GetSysModule().GetVariable("stdout");
            engine.Operations.Invoke(engine.Operations.GetMember(stdout, "flush"));

            List<string> lines = new List<string>();
            string printed = Encoding.UTF8.GetString(output.ToArray());
            output.SetLength(0);
            printed = printed.Replace("\r\n", "\n");
            if (printed.EndsWith("\n"))
            {
                printed = printed.Substring(0, printed.Length - 1);
            }
            if (printed.Length > 0)
            {
                lines.AddRange(printed.Split('\n'));
            }
            if (error != null)
            {
                lines.Add(error);
            }
            return lines;
        }

        #endregion
    }
}
