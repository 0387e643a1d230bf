// Stand-in for the service library that src/Program.cs references (LibServiceApicrypt, ApicryptParam,
// ApicCommunicator): the real library can't be had here. These objects only keep what they are given.
using System.Collections.Generic;
using ApicCommunicator;

namespace LibServiceApicrypt
{
    public class ApicAuthorisedSoftware
    {
    }

    public class ApicApicrypt2
    {
    }

    public class ApicGlobalFunction
    {
    }

    public class ApicNotificationPool
    {
        public string Filename { get; set; }
    }

    public class ApicServerPool
    {
        private readonly int _size;
        private readonly ApicCommunicatorHTTP _communicator;

        public ApicServerPool(int size)
        {
            _size = size;
        }

        public ApicServerPool(int size, ApicCommunicatorHTTP communicator) : this(size)
        {
            _communicator = communicator;
        }
    }

    public class ApicIntermedic2
    {
        private readonly ApicServerPool _serverPool;

        public ApicIntermedic2(ApicServerPool serverPool)
        {
            _serverPool = serverPool;
        }

        public ApicCommunicatorHTTP Communicator { get; set; }
    }

    public class ApicProxyUserManagement
    {
        private readonly ApicIntermedic2 _intermedic2;

        public ApicProxyUserManagement(ApicIntermedic2 intermedic2)
        {
            _intermedic2 = intermedic2;
        }
    }

    public class ApicProxy
    {
        private readonly ApicApicrypt2 _apicrypt;
        private readonly ApicIntermedic2 _intermedic2;

        public ApicProxy(ApicApicrypt2 apicrypt, ApicIntermedic2 intermedic2)
        {
            _apicrypt = apicrypt;
            _intermedic2 = intermedic2;
        }
    }

    public class ApicSessionObject
    {
        private readonly Dictionary<string, object> _objects = new Dictionary<string, object>();

        public string SessionName { get; set; }

        public void addObject(string key, object value)
        {
            _objects[key] = value;
        }
    }

    public class ApicSessionManager
    {
        private readonly ApicSessionObject _session;

        public ApicSessionManager(ApicSessionObject session)
        {
            _session = session;
        }
    }
}

namespace ApicryptParam
{
    public class ApicParamManager
    {
        private readonly string _file;

        public ApicParamManager(string file)
        {
            _file = file;
        }
    }
}

namespace ApicCommunicator
{
    public class ApicCommunicatorHTTP
    {
        private readonly string _clientName;

        public ApicCommunicatorHTTP(string clientName)
        {
            _clientName = clientName;
        }
    }
}
