/*
 * Runs a console host that first checks an optional first argument, which can print assembly
 * versions and exit or turn on logging before startup continues. It then builds the shared service
 * objects and registers each under a string key in one session object, which becomes the global
 * session manager. Next it starts the named pipe and two local web servers and keeps the main
 * thread alive with an endless spinner. A Ctrl-C handler stops the pipe and servers and clears the
 * global references before the process ends.
 */
using System;
using System.IO;
using System.Net.Security;
using LibServiceApicrypt;
using ApicryptParam;
using ApicCommunicator;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Reflection;

namespace apicpipeConsole
{
    class Program
    {
        // name of the pipe
        private const string _pipeName = "ApiPipe";
        private string _loggerConfigurationFile;

        /// <summary>
        /// log level
        /// </summary>
        private static string _logLevel;

        /// <summary>
        /// Start  the  pipe
        /// call  in  the  service AND  in  the  console
        /// </summary>
        /// <param name="args">
        /// arguments from the command line (can be empty)
        /// </param>
         static void Main(string[] args)
        {


            // Only the "--log" argument sets this flag, and only args[0] is examined, so "--log"
            // given after another argument is ignored.
            bool boolSocketLog = false;

            /*
             * CHECK arguments
             */
            if (args.Length > 0)
            {
                /*
                 * VERSION ?
                 */
                if (args[0].ToLower().CompareTo("--version") == 0)
                {
                    // print the version of LibServiceApicrypt

                    foreach (AssemblyName assemblyName in System.Reflection.Assembly.GetExecutingAssembly().GetReferencedAssemblies())
                    {
                        // The check ignores case because both sides are lowercased, and CompareTo
                        // returns 0 on equality. The first matching reference is printed and the
                        // program exits; if there is no match, nothing is printed and it still
                        // exits.
                        if (assemblyName.Name.ToLower().CompareTo("libserviceapicrypt") == 0)
                        {
                            Console.WriteLine(assemblyName.Version);
                            return;
                        }
                    }

                    // LibServiceApicrypt not found
                    return;
                }

                // The comparison is exact, so "--version-full" does not match the earlier
                // "--version" branch and reaches this one.
                if (args[0].ToLower().CompareTo("--version-full") == 0)
                {
                    // print the versions of all referenced assemblies
                    Assembly thisExe;
                    thisExe = System.Reflection.Assembly.GetExecutingAssembly();
                    Console.WriteLine("The executing assembly is {0}.", thisExe);
                    AssemblyName[] references = thisExe.GetReferencedAssemblies();
                    foreach (AssemblyName reference in references)
                    {
                        // BitConverter.ToString writes the public key token as two hex digits per
                        // byte, joined by hyphens.
                        Console.WriteLine("Name={0}, Version={1}, Culture={2}, PublicKey token={3}",
                        reference.Name, reference.Version, reference.CultureInfo.Name,
                        BitConverter.ToString(reference.GetPublicKeyToken()));
                    }
                    return;
                }

                /*
                 * LOG :
                 */
                if (args[0].ToLower().CompareTo("--log") == 0)
                {
                    // Unlike the version options, "--log" does not return, so startup continues
                    // with logging enabled.
                    Console.WriteLine("Activate log ");
                    boolSocketLog = true;

                }
            }

            /*
             * LOG level
             */
            _logLevel = "none";

            if (boolSocketLog == true)
            {
                Console.WriteLine("Store log to : {0}", "/var/log/");
                globalVar.activateLog("/var/log/", "all", "100", "true");
            }


            /*
           * Manage the list of software authorised
           */

            globalVar.SoftwareManager = new ApicAuthorisedSoftware();

            /*
             *create the Apicrypt  object
             */
            ApicApicrypt2 _apicObject = new ApicApicrypt2();



            /*
             * Define parameter file  management
             */
            // parameter are define in the program data folder
            string _optionApicryptFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "optionApicPipe.xml");
            // This value, not the _pipeName constant, is later assigned as the pipe's name.
            string _pipeApic= "apicPipe";

            // The parameter file path is in the machine-wide common application data folder, so
            // every user shares the same options file.
            ApicParamManager _paramApicObject = new ApicParamManager(_optionApicryptFile);

            // Directory of theapp
            string sDirectoryName = AppDomain.CurrentDomain.BaseDirectory;

            /*
             * Create Object for notification
             */
            ApicNotificationPool _notificationPool = new ApicNotificationPool();
            // The notification file sits in the application folder.
            _notificationPool.Filename = Path.Combine(sDirectoryName, "notifications.xml");

            /*
             * create ApicServerPool
             */

            ApicServerPool _serverPool = new ApicServerPool(10);



            /*
             *Create object :
             * 1°) intermedic2
             * 2°) commnunicator get from intermedic2
             * 3°) proxyUserManagement
             * 4°) session manager
             */

            ApicIntermedic2 _intermedic2Object = new ApicIntermedic2(_serverPool);



            ApicCommunicator.ApicCommunicatorHTTP _communicatorObject = new ApicCommunicatorHTTP("apicConsole_"+Assembly.GetExecutingAssembly().GetName().Version.ToString());
            // This pool is built with the communicator, while _intermedic2Object keeps the pool it
            // received at construction.
            _serverPool = new ApicServerPool(10, _communicatorObject);




            ApicSessionObject _sessionObjects;
            _sessionObjects = new ApicSessionObject();
            _sessionObjects.SessionName = "defaut";

            // Each service object is stored under a string key in the same session object, which
            // is named "defaut".
            _sessionObjects.addObject("mail", _intermedic2Object);
            ApicProxyUserManagement _proxyUserManagement = new ApicProxyUserManagement(_intermedic2Object);
            ApicProxy _proxy = new ApicProxy(_apicObject, _intermedic2Object);
            _sessionObjects.addObject("proxy", _proxy);
            _sessionObjects.addObject("proxyUser", _proxyUserManagement);
            _sessionObjects.addObject("notifications", _notificationPool);
            _sessionObjects.addObject("option", _paramApicObject);
            _sessionObjects.addObject("apicrypt", _apicObject);
            ApicGlobalFunction _global;
            _global = new ApicGlobalFunction();
            _sessionObjects.addObject("global", _global);
            // The session manager is created only after all keys have been added, and it is then
            // published through globalVar.
            globalVar.SessionManager = new ApicSessionManager(_sessionObjects);

            /*
            * Create Object apiPipe
            */
            ApicPipe _thePipe = new ApicPipe();


            if (boolSocketLog == true)
            {
                Console.WriteLine("Store log to : {0}", "/var/log/");
                globalVar.activateLog("/var/log/", "all", "100", "true");
            }

            /*
             * Create Object apiPipe
             */

            _thePipe.PipeName = _pipeApic;
            // The communicator is attached to intermedic2 before any socket starts, so it is
            // already in place when the pipe begins serving.
            _intermedic2Object.Communicator = _communicatorObject;

            // start a webServer to test socket

            ApicWebServer _webSocket = new ApicWebServer("127.0.0.1", 1998, false);
            // Both servers listen on the loopback interface and differ only in port and the third
            // constructor argument; the console messages below refer to them by port, 1998 and
            // 1999.
            ApicWebServer _wssSocket = new ApicWebServer("127.0.0.1", 1999,true);

            // cancel  apicPipe
            Console.CancelKeyPress += (s, e) =>
            {
                // The handler does not set e.Cancel, so after it returns, Ctrl-C ends the process
                // as usual.
                Console.Beep();
                Console.WriteLine("Kill received");

                // The null checks let the handler run even if a reference has already been
                // cleared.
                if (_thePipe != null)
                    _thePipe.stopSocket();


                _intermedic2Object = null;

 

                if (_webSocket != null)
                    _webSocket.stop();

                if (_wssSocket != null)
                    _wssSocket.stop();

                _intermedic2Object = null;
                _proxyUserManagement = null;
                _proxy = null;
                globalVar.SessionManager = null;
                globalVar.SoftwareManager = null;
                // The handler waits two seconds after stopping the sockets, then prints the
                // closing message.
                Thread.Sleep(2000);
                Console.Beep();
                Console.WriteLine("End of Work ");
            };

            /*
             * Start the Socket apicpipe
             */
            _thePipe.startSocket();
            Console.WriteLine(" Start the Socket  on 127.0.0.1 port 1998 ! ");
            _webSocket.start();
            Console.WriteLine(" Start the Socket  on 127.0.0.1 port 1999 ! ");
            _wssSocket.start();
            Console.WriteLine("Ready  to go !!! CTRL-C to terminate ");
            // This loop keeps the main thread alive while the servers run. The "\r" moves back to
            // the start of the line, so the "/" and "\" frames replace each other in place once a
            // second.
            while (true)
            {

                Console.Write("\rWORK : /");
                Thread.Sleep(1000);
                Console.Write("\rWORK : \\");
                Thread.Sleep(1000);

            }

        }
        public void startPipe()
        {

        }
    }

    // Constants for this project.
    [Flags]
    public enum Constants
    {
        // Errors
        PipeErrorMask = 0x100,
        // String widths.
        MIN_WIDTH = 5
    }

    /**** ENUM ERROR PIPE START AT 256 ****/

    [Flags]
    public enum PipeError2
    {
        /// <summary>
        /// Pipe error values start at 256 because NoError takes the value of PipeErrorMask (0x100),
        /// and SocketAlreadyOpen follows as 257.
        /// </summary>
        NoError = (int)Constants.PipeErrorMask,   // no error for named pipe 
        SocketAlreadyOpen = 257
    }
}
