using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.IO;

namespace ESRI.ArcGIS.ADF.Connection.IMS
{
	/// <summary>
	/// Class for TCP/IP connection with an IMS server
	/// </summary>
	[Serializable]
	public class TCPConnection : IMSServerConnection
	{
        #region Constructors
        private const int ESRIMAP_STREAM_STATUS_OK = 100;
        private const int ESRIMAP_STREAM_STATUS_ERROR = 101;
        private const int ESRIMAP_STREAM_STATUS_EOF = 102;
        private const int ESRIMAP_STREAM_STATUS_ERROR_MESSAGE = 103;
        /// <summary>
        /// An empty string means no spatial properties block is sent.
        /// </summary>
        private string m_SpatialProperties = string.Empty;
        /// <summary>
        /// -1 means the timeout has not been set.
        /// </summary>
        private int m_recv_timeout = -1;
        private int m_send_timeout = -1;
        /// <summary> 
        /// Blank constructor for a TCPConnection object.
        /// The user must assign the Server and Port properties.
        /// </summary>
        public TCPConnection()
        {
        }

        /// <summary>
        /// Constructor for a TCPConnection object.
        /// The constructor intializes the Server, and Port fields to the passed in values.
        /// </summary>
        /// <param name="host">Host or IP Address of the TCP/IP Server</param>
        /// <param name="port">Port number of the host</param>
        public TCPConnection(string host, int port)
        {
            // The host may be a name or an address; it is resolved on every connect.
            m_host = host;
            m_port = port;
        }

        /// <summary>
        /// This releases a socket that is still open when the object is collected.
        /// </summary>
        ~TCPConnection()
        {
            if (m_socket != null)
                closeConnection();
        }

        #endregion Constructors

        #region Properties
        private string m_host;
        /// <summary>
        /// Host or IP Address of the TCP/IP Server
        /// </summary>
        public string Host
        {
            get
            {
                return m_host;
            }
            set
            {
                m_host = value;
            }
        }

        private int m_port;
        /// <summary>
        /// Port Number of the TCP/IP Server
        /// </summary>
        public int Port
        {
            get
            {
                return m_port;
            }
            set
            {
                m_port = value;
            }
        }

        /// <summary>
        /// Specify the subject location of the data in XML.
        /// </summary>
        public string SpatialProperties
        {
            set
            {
                m_SpatialProperties = value;
            }
            get
            {
                return m_SpatialProperties;
            }
        }

        /// <summary>
        /// ReceiveTimeOut Property.
        /// -1 if the user has not changed the value explicitly.
        /// int value in miliseconds.
        /// </summary>
        public int ReceiveTimeOut
        {
            set
            {
                m_recv_timeout = value;
            }
            get
            {
                return m_recv_timeout;
            }
        }

        /// <summary>
        /// SendTimeOut Property.
        /// -1 if the user has not changed the value explicitly.
        /// int value in miliseconds.
        /// </summary>
        public int SendTimeOut
        {
            get
            {
                return m_send_timeout;
            }
            set
            {
                m_send_timeout = value;
            }
        }
        #endregion Properties

        #region public methods
       
        #region Socket methods

        /// <summary>
        /// A socket cannot be serialized. After deserialization this is null, and the next Send or
        /// IsAlive connects again.
        /// </summary>
        [NonSerialized]
        private Socket m_socket;
        private void establishConnection()
        {
            // Any earlier socket is closed first, so at most one socket is open per instance.
            if (m_socket != null)
                closeConnection();
            try
            {
                // Only the first address that Dns.Resolve returns is used.
                IPEndPoint ep = new IPEndPoint(Dns.Resolve(m_host).AddressList[0], m_port);
                m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                m_socket.Connect(ep);
                if (m_recv_timeout > 0) m_socket.ReceiveTimeout = m_recv_timeout;
                if (m_send_timeout > 0) m_socket.SendTimeout = m_send_timeout;
            }
            catch (SocketException ex)
            {
                #region exceptions
                // On a failed connect the socket is closed and set to null, so a later
                // closeConnection does nothing. The SocketException is kept as the inner
                // exception.
                try
                {
                    if (m_socket != null)
                        m_socket.Close();
                }
                catch
                {
                }
                finally
                {
                    m_socket = null;
                }
                throw new TCPConnectionException(ResourceUtility.GetResourceString("TcpConnectionExceptionOnConnect"), ex);
                #endregion
            }
        }

        /// <summary>
        /// close connection with the IMS server
        /// </summary>
        private void closeConnection()
        {
            try
            {
                // Returning early on null lets this be called repeatedly, as IsAlive does after a
                // failed connect.
                if (m_socket == null) return;
                m_socket.Shutdown(SocketShutdown.Both);
                m_socket.Close();
                m_socket = null;
            }
            catch (ObjectDisposedException) { /*This is Ok if the connection has already been Closed*/}
            catch (SocketException ex)
            {
                #region exceptions
                // Even when Shutdown fails, the socket is closed and nulled before the wrapped
                // exception is thrown.
                try
                {
                    if (m_socket != null)
                        m_socket.Close();
                }
                catch
                {
                }
                finally
                {
                    m_socket = null;
                }
                throw new TCPConnectionException(ResourceUtility.GetResourceString("TcpConnectionExceptionOnClose"), ex);
                #endregion
            }
            
        }
        #endregion

        /// <summary>
        /// determine if the connection with the server is  working
        /// </summary>
        /// <returns></returns>
        public override bool IsAlive()
        {
            try
            {
                // Only a TCP connect and disconnect is tried; no request is sent.
                establishConnection();
                closeConnection();
            }
            catch (Exception)
            {
                closeConnection();
                // Any failure, including a resolve or connect error, gives false instead of an
                // exception.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends the request to the IMS Server to process and respond with the AXL.
        /// </summary>
        /// <param name="request">The full AXL as a string to be sent to the Server</param>
        /// <returns>The response string from the Server.  In this case it should be XML</returns>
        public override string Send(string request)
        {
            return Send(request, null);
        }

        /// <summary>
        /// Sends the request to the IMS Server to process and respond with the response
        /// </summary>
        /// <param name="request">The full AXL as a string to be sent to the Server</param>
        /// <returns>The response string from the Server.  In this case it should be XML</returns>
        public override string Send(string request, string customservice)
        {
            // Every Send opens a fresh connection and closes it before returning, even on failure.
            establishConnection();
            // This stays null if any step below fails.
            string serverResponseXml = null;
            Exception exThrown = null;
            try
            {
                UTF8Encoding encoding = new UTF8Encoding();

                //now send the service name to the ims 
                //the messageFormat is serviceNameValuePair&ArcIMSClientVersionNumber
                // Eg ServiceName=World&ClientVersion=1.0
                // Eg ServiceName=World&ClientVersion=1.0&CustomService=cmddsc.cs
                
                string serviceNameValuePair = "ServiceName=" + ServiceName + "&ClientVersion=4.0";

                // CustomService is appended only when a non-empty name is given.
                if (customservice != null && customservice != string.Empty)
                {
                    serviceNameValuePair += "&CustomService=" + customservice;
                }
                
                byte[] serviceBuffer = encoding.GetBytes(serviceNameValuePair);
                // Each block is prefixed by its length as a 4-byte big-endian int counting UTF-8
                // bytes, not chars. For example, "ServiceName=World&ClientVersion=4.0" is 35
                // bytes, sent as 00 00 00 23.
                byte[] serviceBufferByteCount = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(encoding.GetByteCount(serviceNameValuePair)));
                m_socket.Send(serviceBufferByteCount, serviceBufferByteCount.Length, SocketFlags.None);
                m_socket.Send(serviceBuffer, serviceBuffer.Length, SocketFlags.None);

                // Now send whether the client supports additional data types
                // spatial properties is the only one supported
                // 4 bytes for an unsigned int
                int types = 1;
                // The type flag tells the server how many blocks follow: 1 means only the request,
                // 3 means the request and then the spatial properties block. Keep the flag and the
                // block that is sent in step.
                if (!string.IsNullOrEmpty(SpatialProperties))
                {
                    types = 3;
                }
                // The flag is sent in network byte order, like the length prefixes.
                types = IPAddress.HostToNetworkOrder(types);
                byte[] arrTypes = BitConverter.GetBytes(types);
                m_socket.Send(arrTypes, arrTypes.Length, SocketFlags.None);

                // Now send the request
                byte[] requestBuffer = encoding.GetBytes(request);
                byte[] requestBufferByteCount = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(encoding.GetByteCount(request)));
                m_socket.Send(requestBufferByteCount, requestBufferByteCount.Length, SocketFlags.None);
                m_socket.Send(requestBuffer, requestBuffer.Length, SocketFlags.None);
                
                // Finally, send the spatial properties string
                if (!string.IsNullOrEmpty(SpatialProperties))
                {
                    byte[] spatialPropertiesBuffer = encoding.GetBytes(SpatialProperties);
                    byte[] spatialPropertiesBufferByteCount = BitConverter.GetBytes(IPAddress.HostToNetworkOrder(encoding.GetByteCount(SpatialProperties)));
                    m_socket.Send(spatialPropertiesBufferByteCount, spatialPropertiesBufferByteCount.Length, SocketFlags.None);
                    m_socket.Send(spatialPropertiesBuffer, spatialPropertiesBuffer.Length, SocketFlags.None);
                }

                // Now read the response into the var serverResponseXml
                serverResponseXml = "";
                // A NetworkStream built without ownsSocket does not own the socket. Closing the
                // reader leaves the socket to closeConnection.
                StreamReader readstream = new StreamReader(new NetworkStream(m_socket), encoding);
                // ReadToEnd returns only when the server closes its side, so each connection
                // carries exactly one request.
                serverResponseXml = readstream.ReadToEnd();
                readstream.Close();
            }

            catch (ObjectDisposedException odEx)
            {
                #region exceptions
                exThrown = new TCPConnectionException(ResourceUtility.GetResourceString("TcpConnectionExceptionOnSendCloseSocket"), odEx);
                #endregion
            }
            catch (ArgumentNullException anEx)
            {
                #region exceptions
                exThrown = new TCPConnectionException(ResourceUtility.GetResourceString("TcpConnectionExceptionOnSendReceiveBufferNull"), anEx);
                #endregion
            }
            catch (ArgumentOutOfRangeException aorEx)
            {
                #region exceptions
                exThrown = new TCPConnectionException(ResourceUtility.GetResourceString("TcpConnectionExceptionOnSendReceiveOffsetExceedSizeOfBuffer"), aorEx);
                #endregion
            }
            catch (ArgumentException aEx)
            {
                #region exceptions
                exThrown = new TCPConnectionException(ResourceUtility.GetResourceString("TcpConnectionExceptionOnSendSeOffsetExceedSizeOfBuffer"), aEx);
                #endregion
            }
            catch (SocketException sEx)
            {
                #region exceptions
                exThrown = new TCPConnectionException(ResourceUtility.GetResourceString("TcpConnectionExceptionOnSendSocketException"), sEx);
                #endregion
            }
            catch (NullReferenceException nrEx)
            {
                #region exceptions
                exThrown = new TCPConnectionException(ResourceUtility.GetResourceString("TcpConnectionExceptionOnSendInvalidConnection"), nrEx);
                #endregion
            }
            catch (Exception exception)
            {
                // Exceptions not matched above are passed on unwrapped.
                exThrown = exception;
            }
            
            // Regardless of the outcome, make sure we disconnect from the server
            closeConnection();
            
            // Check to see if we need to throw the neatly wrapped exception thrown previously
            // We needed to have this outside the try { } catch { } because the serverResponseXml could have been set.
            if (exThrown != null)
            {
                throw exThrown;
            }
            return serverResponseXml;
        }

        #endregion public methods
	}


    /// <summary>
    /// Represents errors that occur when there's a technical difficulty with communication
    /// with the IMS instance, for TCP connections.
    /// </summary>
    [Serializable]
    public sealed class TCPConnectionException : Exception
    {
        public TCPConnectionException() { }

        public TCPConnectionException(string message)
            : base(message) { }

        public TCPConnectionException(string message, Exception innerEx)
            : base(message, innerEx) { }
    }
}
