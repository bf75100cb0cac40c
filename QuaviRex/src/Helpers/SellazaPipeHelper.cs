using System;
using System.IO;
using System.IO.Pipes;
using System.Collections.Generic;
using System.Text;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Threading;

/// <summary>
/// This class provides functions to communicate data between two processes
/// using named pipes.
/// </summary>
namespace QuaviRex.Helpers
{
  /// <summary>
  /// Pipe endpoint for one side of a two-process link: the creating side is the server, the side
  /// given the names is the client; all messages are a 4-byte length followed by that many bytes.
  /// </summary>
  public class SellazaPipeHelper
  {
    public const string TAG = nameof(SellazaPipeHelper);

    /// <summary>
    /// First parameter of a message from the add-in: OutlookData is followed by the message id
    /// and a text, OutlookCommand by the id only. The values share the numbering of the
    /// DJOWMessage ids that travel in the first parameter too.
    /// </summary>
    public enum DataType
    {
      OutlookData = 4,
      OutlookCommand = 5
    }

    // Largest message accepted from the pipe
    const int MaxMessageSize = 268435456;

    // Cancellation tokens for waiting on pipe connection.  Just an attempt to solve the problem
    // of not being able to dispose the server pipe object by telling it to disconnect.  This
    // solution means that this class works (kind of) but leaves a thread running somewhere in .NET
    // that will never terminate.
    CancellationTokenSource InputCancellationToken = new CancellationTokenSource();
    CancellationTokenSource OutputCancellationToken = new CancellationTokenSource();

    // For client-server communication
    PipeStream Input, Output;
    bool IsServer;
    string PipeNameInput, PipeNameOutput;

    // Cancel any operation in progress
    bool Canceling;

    // Constructor, destructor
    public SellazaPipeHelper()
    {
    }

    /// <summary>
    /// Create the pipes. This should be done by the side that creates the
    /// objects to be shared and thus hosts the out of process
    /// COM servers.
    /// </summary>
    /// <param name="sPipeNameInput">The name of the pipe data going into this process.</param>
    /// <param name="sPipeNameOutput">The name of the pipe data going out of this process.</param>
    /// <returns>Success, or throws an exception.</returns>
    public bool CreatePipes(string sPipeNameInput, string sPipeNameOutput)
    {
      bool bResult = false;

      try
      {
        Canceling = false;

        // Allow reuse of cancellation tokens
        if (InputCancellationToken.IsCancellationRequested)
          InputCancellationToken = new CancellationTokenSource();
        if (OutputCancellationToken.IsCancellationRequested)
          OutputCancellationToken = new CancellationTokenSource();
        PipeNameInput = sPipeNameInput;
        PipeNameOutput = sPipeNameOutput;

        // create a piped through which this application can communicate with the out of process
        // COM class that wants to access the current target
        var rule = new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                                      PipeAccessRights.ReadData |
                                      PipeAccessRights.WriteData |
                                      PipeAccessRights.ReadAttributes |
                                      PipeAccessRights.WriteAttributes |
                                      PipeAccessRights.ReadExtendedAttributes |
                                      PipeAccessRights.WriteExtendedAttributes |
                                      PipeAccessRights.ReadPermissions |
                                      PipeAccessRights.Synchronize,
          AccessControlType.Allow);
        var pipesec = new PipeSecurity();
        pipesec.AddAccessRule(rule);

        // If we've prviously opened a pipe, close it first
        if (Input != null || Output != null)
          ClosePipes();

        // If input and output are the same, we can support bidirectional communication over a single pipe; otherwise, we need two.
        if ((sPipeNameInput != null) && (sPipeNameOutput != null) && (sPipeNameInput.Equals(sPipeNameOutput)))
        {
          // A single InOut pipe serves both directions when the names match; Output then aliases
          // Input, which ClosePipes and Cancel must not dispose twice.
          Input = new NamedPipeServerStream(sPipeNameInput, PipeDirection.InOut, -1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 1024, 1024, pipesec);
          Output = Input;
        }
        else
        {
          // Unlimited instances (-1), asynchronous mode so WaitForConnectionAsync can be
          // cancelled, 1 KB buffers.
          Input = new NamedPipeServerStream(sPipeNameInput, PipeDirection.In, -1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 1024, 1024, pipesec);
          Output = new NamedPipeServerStream(sPipeNameOutput, PipeDirection.Out, -1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 1024, 1024, pipesec);
        }

        IsServer = true;
        bResult = true;
      }
      catch (Exception ex)
      {
        Log.e(TAG, "CreatePipes()", ex);
      }

      return bResult;
    }

    /// <summary>
    /// Open the pipes.  This should be done by the side that is given their names.  
    /// </summary>
    /// <param name="sPipeNameInput">The name of the pipe data going into this process.</param>
    /// <param name="sPipeNameOutput">The name of the pipe data going out of this process.</param>
    /// <returns>Success, or throws an exception.</returns>
    public bool OpenPipes(string sPipeNameInput, string sPipeNameOutput)
    {
      bool bResult = false;
      try
      {
        Canceling = false;
        PipeNameInput = sPipeNameInput;
        PipeNameOutput = sPipeNameOutput;

        // Input and output pipes may be the same;
        if (sPipeNameInput != null && sPipeNameOutput != null && sPipeNameInput.Equals(sPipeNameOutput))
        {
          Input = new NamedPipeClientStream(".", sPipeNameInput, PipeDirection.InOut);
          Output = Input;
        }
        else
        {
          Input = new NamedPipeClientStream(".", sPipeNameInput, PipeDirection.In);
          Output = new NamedPipeClientStream(".", sPipeNameOutput, PipeDirection.Out);
        }

        IsServer = false;
        bResult = true;
      }
      catch (Exception ex)
      {
        Log.e(TAG, "OpenPipes()", ex);
      }

      return bResult;
    }

    // ClosePipes 
    public bool ClosePipes()
    {
      bool bResult = false;

      try
      {
        // Clearing Output when it aliases Input makes the shared stream close only once.
        if (Output == Input)
          Output = null;
        if (Input != null)
        {
          Input.Close();
          Input.Dispose();
          Input = null;
        }
        if (Output != null)
        {
          Output.Close();
          Output.Dispose();
          Output = null;
        }
        bResult = true;
      }
      catch (Exception ex)
      {
        Log.e(TAG, "ClosePipes()", ex);
      }

      return bResult;
    }

    // Connect to the pipes.  Open() or Create() must have been called before 
    // calling ConnectToPipe().  Users may call WaitForPipeConnection() if they
    // want to.  If not called by the user, the library will call this method
    // with just a little more delay for any pipe error checking.
    public bool ConnectPipes(int iTimeoutMS = 10000)
    {
      bool bResult = false;

      try
      {
        // The server waits wile the client sends the handle.
        if (IsServer)
        {
          // If these two pipes are really one, then instead of waiting twice, we only need to wait once.
          if (Input == Output)
            ((NamedPipeServerStream)Input).WaitForConnectionAsync(InputCancellationToken.Token).Wait();
          else
          {
            ((NamedPipeServerStream)Input).WaitForConnectionAsync(InputCancellationToken.Token).Wait();
            ((NamedPipeServerStream)Output).WaitForConnectionAsync(OutputCancellationToken.Token).Wait();
          }
          bResult = true;
        }

        // The client just connects to the pipes.
        else
        {
          if (Input == Output)
            ((NamedPipeClientStream)Input).Connect(iTimeoutMS);
          else
          {
            ((NamedPipeClientStream)Input).Connect(iTimeoutMS);
            ((NamedPipeClientStream)Output).Connect(iTimeoutMS);
          }
          bResult = true;
        }
      }
      catch (IOException)
      {
      }
      catch (Exception ex)
      {
        if (!Canceling)
        {
          // Short timeouts come from retry paths, so their failures are logged only at debug
          // level.
          if (iTimeoutMS < 10000)
            Log.d(TAG, "ConnectPipes(" + iTimeoutMS.ToString() + ", " + PipeNameInput + ")", ex);
          else
            Log.e(TAG, "ConnectPipes(" + iTimeoutMS.ToString() + ", " + PipeNameInput + ")", ex);
        }
      }

      return bResult;
    }

    // Recreate the pipes that were created by CreatePipes() during an earlier session, if they got closed.
    public void RecreatePipes() => CreatePipes(PipeNameInput, PipeNameOutput);

    // Reconnect the pipes if they aren't connected anymore
    public bool ReconnectPipes(int iTimeoutMS = 10000)
    {
      bool result = false;

      // Save the pipe names before they're deleted with ClosePipes()
      string sInput = PipeNameInput;
      string sOutput = PipeNameOutput;

      // The client opens the pipe.
      if (!IsServer)
      {
        ClosePipes();
        if (OpenPipes(sInput, sOutput))
          result = ConnectPipes(iTimeoutMS);
      }

      // The server recreates the pipe.
      else
      {
        ClosePipes();
        if (CreatePipes(sInput, sOutput))
        {
          // Bound the server's wait for a client by the requested timeout.
          InputCancellationToken.CancelAfter(iTimeoutMS);
          OutputCancellationToken.CancelAfter(iTimeoutMS);
          result = ConnectPipes(iTimeoutMS);
        }
      }

      return result;
    }

    // Write a message to the specified pipe.  Data are written as 4 bytes of int,
    // followed by a buffer of that byte length.
    public bool WriteToPipe(byte[] cbData)
    {
      bool result = false;
      byte[] buffer = null;

      try
      {
        // Write out the message length.
        buffer = BitConverter.GetBytes(cbData.Length);
        Output.Write(buffer, 0, buffer.Length);

        // Write out the message data.
        Output.Write(cbData, 0, cbData.Length);

        result = true;
      }
      catch (Exception ex)
      {
        try
        {
          // If there's any error, try to reconnect.
          Log.d(TAG, "WriteToPipe() failed, reconnecting and trying again. " + ex.ToString()); // Do this in a debug build, because it may commonly occur.
          // Reconnect uses a 2-second timeout so a failed write does not block for the full 10
          // seconds; the message is retried once only.
          if (ReconnectPipes(2000))
          {
            // If the second attempt fails, we're done.
            Output.Write(buffer, 0, buffer.Length);
            Output.Write(cbData, 0, cbData.Length);
            result = true;
            Log.d(TAG, "WriteToPipe() succeeded after reconnect"); // Do this in a debug build, because it may commonly occur.
          }
        }
        catch (Exception ex2)
        {
          Log.e(TAG, "WriteToPipe()", ex2);
        }
      }

      return result;
    }

    // Write parameters to the specified pipe.  The parameter block is assembled using the
    // SellazaPipeParameters class, and then written to the pipe.
    public bool WriteToPipe(SellazaPipeParameters pipeParameters)
    {
      bool result = false;

      var ans = pipeParameters.GetOutput();
      if (ans != null)
        result = WriteToPipe(ans);

      return result;
    }

    // Read a message from the specified pipe.  Data are read as 4 bytes of int,
    // followed by a buffer of that byte length.
    // The buffer may also be null terminated if strings are being passed, but that is optional.
    public byte[] ReadFromPipe()
    {
      byte[] cbMessageLen = new byte[4];
      byte[] cbMessage = null;

      try
      {
        if (!ReadFullBuffer(cbMessageLen))
          return null;

        // BitConverter uses machine byte order, so both processes must share it; a prefix like
        // 0x00000010 reads as 16 bytes on little-endian machines.
        int nMessageLen = BitConverter.ToInt32(cbMessageLen, 0);
        // A negative or oversized length means the stream is out of step or the peer is broken;
        // rejecting it avoids allocating up to 2 GB from a garbled prefix.
        if (nMessageLen < 0 || nMessageLen > MaxMessageSize)
        {
          Log.d(TAG, "ReadFromPipe() invalid message size (" + nMessageLen.ToString() + ")");
          return null;
        }

        cbMessage = new byte[nMessageLen];
        if (!ReadFullBuffer(cbMessage))
          return null;
      }
      catch (Exception ex)
      {
        if (!Canceling)
          Log.e(TAG, "ReadFromPipe()", ex);
        cbMessage = null;
      }

      return cbMessage;
    }

    /// <summary>
    /// Like File.Read() on a pipe, a pipe read may return fewer bytes than requested. This
    /// implements the retry loop required to read the requested number of bytes or
    /// until a real error or an orderly disconnect occurs.
    /// </summary>
    /// <param name="cbBuffer">The buffer into which to read.  The buffer size is the number of bytes to read.</param>
    /// <returns>false if an error occurred or the pipe was closed gracefully with no bytes, otherwise true.</returns>
    bool ReadFullBuffer(byte[] cbBuffer)
    {
      int nTotalBytesRead = 0;

      while (nTotalBytesRead < cbBuffer.Length)
      {
        // Input is re-read each pass because Cancel() may null it from another thread while a read
        // is blocked.
        var pipe = Input;
        if (pipe == null)
          return false;

        // Read may return fewer bytes than asked, so the loop keeps reading at the offset already
        // filled until the buffer is full.
        int nBytesRead = pipe.Read(cbBuffer, nTotalBytesRead, cbBuffer.Length - nTotalBytesRead);
        // Zero bytes means the peer closed the pipe; a partial message is dropped rather than
        // returned.
        if (nBytesRead <= 0)
        {
          if (nTotalBytesRead > 0 && !Canceling)
            Log.d(TAG, "ReadFromPipe() pipe closed partway through a read (" + nTotalBytesRead.ToString() + " of " + cbBuffer.Length.ToString() + " bytes)");
          return false;
        }
        nTotalBytesRead += nBytesRead;
      }

      return true;
    }

    /// <summary>
    /// Read parameters from a pipe.  The parameter block is read into a buffer, and then
    /// assembled by the SellazaPipeParameters class.
    /// </summary>
    /// <returns>A SellazaPipeParameters class if successful, or null if an error occurs.</returns>
    public SellazaPipeParameters ReadParametersFromPipe()
    {
      // Read in a block of data containing the length of the remaining block
      var cbBuffer = ReadFromPipe();
      // An empty message carries no parameters and is treated like a failed read.
      if (cbBuffer == null || cbBuffer.Length == 0)
        return null;

      // Now build a list of SellazaPipeParameters from the data we read
      return new SellazaPipeParameters(cbBuffer);
    }

    // Check if there is data available on the input pipe.
    public bool IsInputAvailable() => Input.IsConnected;

    /// <summary>
    /// Is the pipe connected?
    /// </summary>
    public bool IsConnected
    {
      get
      {
        bool bResult = false;

        bResult = (Input != null && Input.IsConnected &&
                   Output != null && Output.IsConnected);

        if (bResult)
          bResult = (Input != null && Input.IsConnected &&
                     Output != null && Output.IsConnected);

        return bResult;
      }
    }

    public void Cancel()
    {
      Canceling = true;

      // If input and output are the same, we only have one pipe to close.
      if (Input == Output)
        Output = null;

      // Dispose() doesn't seem to close pending connections in the server stream, so we have to do that explicitly.
      // Otherwise WaitForConnectionAsync() keeps returning canceled every time, so we retry much more often than need to be, eating all CPU.
      // Even after Disconnect(), the pipe doesn't close.  We have to cancel the wait separately with a cancellation token.
      if (Input != null)
      {
        // A cast to the server type means Cancel() is meant for the server side; a client stream
        // here would throw.
        if (!((NamedPipeServerStream)Input).IsConnected)
          InputCancellationToken.Cancel();
        else
          ((NamedPipeServerStream)Input).Disconnect();
        Input.Dispose();
        Input = null;
      }
      if (Output != null)
      {
        if (!((NamedPipeServerStream)Output).IsConnected)
          OutputCancellationToken.Cancel();
        else
          ((NamedPipeServerStream)Output).Disconnect();
        Output.Dispose();
        Output = null;
      }
    }

    /// <summary>
    /// A helper class to read/write typed parameters via the pipe.  The parameter block is
    /// sent in a buffer with the length of the buffer, so add any error checking you need.
    /// </summary>
    public class SellazaPipeParameters
    {
      // data to be sent
      byte[] Data;
      int Position;  // When reading, position within the Data buffer.
      List<SellazaPipeParameter> Output = new List<SellazaPipeParameter>();

      // constructor
      public SellazaPipeParameters()
      {
      }

      // constructor
      public SellazaPipeParameters(byte[] cbData) => Data = cbData;

      // Read one Output from the Data buffer.  When called repeatedly, it will keep returning
      // each subsequent Output until there are none remaining.
      byte[] ReadParameter(out int iSize) => ReadParameter(out iSize, 0);
      /// <summary>
      /// Each parameter is a 4-byte length then its bytes; iExtraSize adds zeroed trailing bytes to
      /// the returned buffer. A length larger than the remaining data yields null but still
      /// advances Position past the prefix.
      /// </summary>
      byte[] ReadParameter(out int iSize, int iExtraSize)
      {
        byte[] result = null;

        // Fewer than 4 bytes left at Position would make ToInt32 throw; callers then get false.
        if (Data != null && Data.Length > 0 && Position < Data.Length)
        {
          // Calculate length of the output, and advance past the length
          iSize = BitConverter.ToInt32(Data, Position);
          Position += 4;

          if (iSize <= Data.Length - Position)
          {
            // Reserve some space for iExtraSize
            result = new byte[iSize + iExtraSize];

            // Copy the output data
            Array.Copy(Data, Position, result, 0, iSize);
            Position += iSize;
          }
        }
        else
          iSize = 0;

        return result;
      }

      // Read the next Output as a string
      public bool ReadParameterString(out string sResult)
      {
        byte[] data = null;
        bool result = false;
        int iSize = 0;

        sResult = "";
        data = ReadParameter(out iSize);
        // Strings are UTF-16, so at least 2 bytes are needed; an empty string therefore reads back
        // as failure.
        if (data != null && iSize >= 2)
        {
          sResult = Encoding.Unicode.GetString(data);
          result = true;
        }

        return result;
      }

      // Read the next Output as an integer
      public bool ReadParameterInt(out int iResult)
      {
        bool result = false;
        byte[] data = null;
        int iSize = 0;

        iResult = 0;
        data = ReadParameter(out iSize);
        // Exactly 4 bytes is required, so a parameter of another type at this position is rejected
        // but still consumed.
        if (data != null && data.Length == 4)
        {
          iResult = BitConverter.ToInt32(data, 0);
          result = true;
        }

        return result;
      }

      // Read the next Output as a binary block
      public bool ReadParameterBinary(out byte[] cbResult)
      {
        bool result = false;
        byte[] data = null;
        int iSize = 0;

        cbResult = null;
        data = ReadParameter(out iSize);
        // An empty binary parameter reads back as failure, though it was consumed.
        if (data != null && data.Length > 0)
        {
          cbResult = data;
          result = true;
        }

        return result;
      }

      // Make one buffer with all the outputs
      public byte[] GetOutput()
      {
        byte[] result = null;
        int nCount = Output.Count;
        int i, ncbTotal = 0, iDest = 0;
        SellazaPipeParameter pp = null;

        // Figure out total length of all parameters, including the sizes of each one.
        for (i = 0; i < nCount; i++)
        {
          pp = (SellazaPipeParameter)Output[i];
          // Parameters with null data are skipped entirely, so the reader sees no slot for them
          // and later values shift position.
          if (pp.Data != null)
            ncbTotal += pp.Data.Length + sizeof(int);  // each parameter will be prepended by an int holding its size, so add that in
        }

        // Allocate a buffer big enough
        iDest = 0;
        result = new byte[ncbTotal];

        // Copy each parameter full output, and prepend the size of each one
        for (i = 0; i < nCount; i++)
        {
          pp = (SellazaPipeParameter)Output[i];
          if (pp.Data != null)
          {
            // Each block is its 4-byte length then its data; e.g. one int gives 8 bytes: 04 00 00
            // 00 then the value.
            Array.Copy(BitConverter.GetBytes(pp.Data.Length), 0, result, iDest, 4);
            iDest += 4;
            Array.Copy(pp.Data, 0, result, iDest, pp.Data.Length);
            iDest += pp.Data.Length;
          }
        }

        return result;
      }

      // Write a Output of the type specified
      public void WriteParameterString(string sValue)
      {
        // Throws on a null string, since Encoding.GetBytes rejects null.
        SellazaPipeParameter pp = new SellazaPipeParameter(Encoding.Unicode.GetBytes(sValue));
        Output.Add(pp);
      }
      public void WriteParameterInt(int iValue)
      {
        SellazaPipeParameter pp = new SellazaPipeParameter(BitConverter.GetBytes(iValue));
        Output.Add(pp);
      }
      public void WriteParameterBinary(byte[] cbValue)
      {
        SellazaPipeParameter pp = new SellazaPipeParameter(cbValue);
        Output.Add(pp);
      }
    }

    /// <summary>
    /// A helper class for SellazaPipeParameters to read/write parameters of the appropriate type
    /// </summary>
    public class SellazaPipeParameter
    {
      // construtors
      public SellazaPipeParameter() { }
      public SellazaPipeParameter(byte[] cbData) => Data = cbData;

      // data
      public byte[] Data;
    }
  }
}
