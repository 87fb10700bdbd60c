using System;
using System.Collections.Generic;
using System.Linq;
using HtmlAgilityPack;
using System.IO;

namespace ProcedoCLI
{
    class Program
    {
        /*********************************
         * Required Commands
         * [-g: what to get]
         * [-s: what to select]
         * ******************************/

        static System.Diagnostics.Process phantomjs = new System.Diagnostics.Process();
        /// <summary>
        /// These relative paths resolve against the working directory. Separate runs share state
        /// only through these files: "-g data" writes data.bin, "-s node" reads it and writes
        /// nodes.bin, and "-g attr" and "-g text" read nodes.bin.
        /// </summary>
        static string tempDataFile = "data.bin";
        static string tempUrlFile = "tempurl.dat";
        static string tempNodeCollectionFile = "nodes.bin";



        /// <summary>
        /// This is just a wrapper for the Execute function.
        /// Calls Execute using the stack returned by stackifyCommands
        /// Writes the result to the console if it's not empty.
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            // Only one command is interpreted per run, and any arguments left on the stack are
            // ignored.
            var commands = Execute(stackifyCommands(args));
            foreach(var item in commands)
            {
                // A successful fetch or selection returns "", so nothing is printed.
                if (item.Trim() != "")
                {
                    Console.WriteLine(item.Trim());
                }
            }
        }


        /// <summary>
        /// Given a url, this writes the url to the temporary
        /// tempUrlFile and starts up an instance of phantomjs
        /// running fetcher.js.
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        static string startBrowsing(string url)
        {
            // The URL reaches fetcher.js through this file. Disposing the writer closes the file
            // before phantomjs starts, so the script sees the full URL.
            Stream stream = File.Open(tempUrlFile, FileMode.Create);
            using (StreamWriter sw = new StreamWriter(stream))
            {
                sw.Write(url);
            }

            phantomjs.Start();
            // ReadToEnd blocks until phantomjs closes its standard output. The whole page text
            // then arrives as one string.
            return phantomjs.StandardOutput.ReadToEnd();
        }

        /// <summary>
        /// A simple helper function for starting
        /// phantomjs.
        /// </summary>
        static void initPhantom()
        {
            phantomjs.StartInfo.FileName = "phantomjs.exe";
            phantomjs.StartInfo.Arguments = " fetcher.js";
            phantomjs.StartInfo.CreateNoWindow = false;
            // Redirecting standard output requires UseShellExecute to be false.
            phantomjs.StartInfo.UseShellExecute = false;
            phantomjs.StartInfo.RedirectStandardOutput = true;
            
        }

        /// <summary>
        /// This is where the real work is done.
        /// This function attempts to interpret the
        /// first command on the stack and then calls
        /// the appropriate function/process.
        /// </summary>
        /// <param name="commands"></param>
        /// <returns></returns>
        static List<string> Execute(Stack<string> commands)
        {
            var execOutput = new List<string>();
            // SafePop returns "" on an empty stack, so running with no arguments prints " is not a
            // valid command" instead of throwing.
            var command = SafePop(commands);
            switch (command.ToUpper())
            {
                case "-G":
                    execOutput.Add(getCmd(commands));
                    break;
                case "-S":
                    execOutput.Add(selectCmd(commands));
                    break;
                default:
                    execOutput.Add(command + " is not a valid command");
                    break;
            }
            return execOutput;
        }
        
        /// <summary>
        /// This function is what we use to interpret
        /// the -g command. Given a stack of commands,
        /// this function tries to interpret the subcommands
        /// and calls the appropriate function.
        /// </summary>
        /// <param name="commands"></param>
        /// <returns></returns>
        static string getCmd(Stack<string> commands)
        {
            string response = "";
            var command = SafePop(commands);
            switch (command.ToUpper())
            {
                case "DATA":
                    response = getHtmlFromUrl(commands);
                    break;
                case "ATTR":
                    response = getNodeAtributes(commands);
                    break;
                case "TEXT":
                    response = getNodeInnerText(commands);
                    break;
                default:
                    response = command + " is not a valid sub command for -g";
                    break;
            }
            return response;
        }

        /// <summary>
        /// This function gets a URL from the given stack of
        /// commands and then feeds the URL to phantomjs
        /// saves the result into a temporary file, tempDataFile.
        /// </summary>
        /// <param name="commands"></param>
        /// <returns></returns>
        static string getHtmlFromUrl(Stack<string> commands)
        {
            string output = "";
            var url = SafePop(commands);
            // data.bin is written before the page is checked, so a fetch that yields no head or
            // body elements still replaces the previously saved page.
            if (url != "")
            {
                initPhantom();
                string data = startBrowsing(url);
                HtmlData htmlData = new HtmlData();
                htmlData.Data = data;
                HTML.SaveToBinary(htmlData, tempDataFile);
                var htmlDoc = HTML.Parse(data);
                int res = HTML.CountAll(htmlDoc);
                if(res < 1)
                {
                    output = "Please enter a valid URL...";
                }
            }
            else
            {
                output = "Please enter a valid URL...";
            }

            return output;
        }

        /// <summary>
        /// This gets a value from the attribute set
        /// of all the nodes in the NodeCollection
        /// </summary>
        /// <param name="commands"></param>
        /// <returns></returns>
        static string getNodeAtributes(Stack<string> commands)
        {
            string output = "";
            var attribute = SafePop(commands);
            // This throws if no "-s node" run has yet created nodes.bin.
            var list = HTML.LoadNodesFromBinary(tempNodeCollectionFile);
            foreach(var item in list)
            {
                var doc = HTML.Parse(item.Data);
                var node = doc.DocumentNode.FirstChild;
                
                // Data is the node's outer HTML, so FirstChild of the reparsed fragment is that
                // element. A missing attribute prints the literal text "null", one line per stored
                // node.
                output += node.GetAttributeValue(attribute, "null") + Environment.NewLine;
            }
            return output;
        }

        /// <summary>
        /// This gets the innerText of all the nodes
        /// in the NodeCollection and returns it.
        /// </summary>
        /// <param name="commands"></param>
        /// <returns></returns>
        static string getNodeInnerText(Stack<string> commands)
        {
            string output = "";
            var attribute = SafePop(commands);
            var list = HTML.LoadNodesFromBinary(tempNodeCollectionFile);
            foreach( var item in list)
            {
                var doc = HTML.Parse(item.Data);
                var node = doc.DocumentNode.FirstChild;
               
                output += node.InnerText + Environment.NewLine;
            }
            return output;
        }

        /// <summary>
        /// This is the analog to the getCmd
        /// function. This function is what we
        /// use to interpret the -s command.
        /// </summary>
        /// <param name="commands"></param>
        /// <returns></returns>
        static string selectCmd(Stack<string> commands)
        {
            string response = "";
            var command = SafePop(commands);
            switch (command.ToUpper())
            {
                case "NODE":
                    // ifList pops "list" when present, so the XPath is always the next item either
                    // way.
                    if (ifList(commands))
                    {
                        response = selectNodes(commands, true);
                    }
                    else
                    {
                        response = selectNodes(commands, false);
                    }
                    break;
                default:
                    response = command + " is not a valid sub command for -s";
                    break;

            }
            return response;
        }

        /// <summary>
        /// This is a simple conditional function.
        /// If the next command on the stack is the word 'list',
        /// this function returns true. If it isn't, it will
        /// return false.
        /// </summary>
        /// <param name="commands"></param>
        /// <returns></returns>
        static bool ifList(Stack<string> commands)
        {
            bool response = false;
            var next = SafePeek(commands);
            // SafePeek yields "null" on an empty stack, so ToUpper never sees a null reference. An
            // XPath written exactly as "list" is taken as the flag.
            if (next.ToUpper() == "LIST")
            {
                SafePop(commands); //Get rid of the 'list' string
                response = true;
            }
            else
            {
                response = false;
            }
            return response;
        }

        /// <summary>
        /// Given a stack
        /// if a list is requested, the function
        /// will fetch the document that the phantom
        /// function downloaded and attempt to select nodes
        /// that match the XPATH that was popped from the given stack.
        /// 
        /// If a list is not requested, the function will only
        /// retrieve Node that is the first node that matches the XPATH.
        /// 
        /// If a match is found, the results is serialized into the
        /// file tempNodeCollectionFile
        /// </summary>
        /// <param name="commands"></param>
        /// <param name="isList"></param>
        /// <returns></returns>
        static string selectNodes(Stack<string> commands, bool isList)
        {
            string response = "";
            var xpath = SafePop(commands);

            var htmlDataObj = HTML.LoadDataFromBinary(tempDataFile);
            var doc = HTML.Parse(htmlDataObj.Data);
            if (doc != null)
            {
                var selectedNodes = doc.DocumentNode.SelectNodes(xpath);
                if (selectedNodes != null)
                {
                    List<Node> nodes = new List<Node>();
                    if (isList)
                    {
                        var list = selectedNodes.ToList();
                        foreach (var node in list)
                        {
                            nodes.Add(new Node { Name = node.OriginalName, Data = node.OuterHtml });
                        }

                    }
                    else
                    {
                        // Because SelectNodes returns null when nothing matches, this branch
                        // always has at least one match. Only that first match is stored.
                        var node = selectedNodes.ToList().FirstOrDefault();
                        nodes.Add(new Node { Name = node.OriginalName, Data = node.OuterHtml });
                    }
                    // nodes.bin is replaced only when something matched, so a failed selection
                    // leaves the previous selection in place.
                    HTML.SaveToBinary(nodes, tempNodeCollectionFile);
                }
                else
                {
                    response = "Couldn't find nodes matching the XPATH...";
                }
            }
            else
            {
                response = "Document is empty...";
            }

            return response;
        }

        /// <summary>
        /// This function transofrms the command line args array
        /// into a stack of strings.
        /// </summary>
        /// <param name="cmds"></param>
        /// <returns></returns>
        static Stack<string> stackifyCommands(string[] cmds)
        {

            // Blank arguments are dropped. Pushing and then reversing puts the first argument on
            // top: "-s node list //a" pops as "-s", "node", "list", "//a".
            Stack<string> prestack = new Stack<string>();
            foreach (var item in cmds)
            {
                if (item.Trim() != "")
                {
                    prestack.Push(item);
                }
            }
            Stack<string> stack = new Stack<string>();
            while (prestack.Count != 0)
            {
                stack.Push(prestack.Pop());
            }

            return stack;
        }

        /// <summary>
        /// This is a wrapper function for empty stacks
        /// If the stack is empty, we don't produce an error
        /// and instead return an emptry string.
        /// </summary>
        /// <param name="stack"></param>
        /// <returns></returns>
        static string SafePop(Stack<string> stack)
        {
            // Callers treat "" as a missing argument, and each reports it through its own message.
            if (stack.Count < 1)
            {
                return "";
            }
            return stack.Pop();
        }
        
        /// <summary>
        /// This is a wrapper function for peeking at the 
        /// top of a stack. If the stack is empty, this function
        /// returns the string 'null'
        /// </summary>
        /// <param name="stack"></param>
        /// <returns></returns>
        static string SafePeek(Stack<string> stack)
        {
            if (stack.Count < 1)
            {
                // The word "null" is returned rather than a null reference, so callers can call
                // string methods on the result.
                return "null";
            }
            return stack.Peek();
        }
    }
}
