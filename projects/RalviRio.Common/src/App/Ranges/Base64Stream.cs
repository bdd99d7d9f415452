namespace App.Ranges
{

  using System.IO;

  /// <summary>
  /// This Steam writes/reads Base64 encoded datas.
  ///
  /// Special behavior: Reading and Writing cannot be combined. Writing will
  /// perform an encoding on the given stream automatically (provided the given
  /// stream can write), while reading will perform a decoding.
  ///
  /// Seek is not supported. While it could be supported for local processing in
  /// this stream, this behavior is more in line with other streams like CryptoStreams.
  /// Flush has to be called at the end of writing to emit the final "=="  when (!) the
  /// datalen is not a multiple of 3.
  /// </summary>
  internal sealed class Base64Stream
    : System.IO.Stream, System.IDisposable
  {

    // Constructors

    private Base64Stream()
    {
    }

    /// <summary>
    /// Reading or writing is chosen on first use
    /// </summary>
    public Base64Stream(System.IO.Stream stream)
    {
      m_BaseStream = stream;
    }

    /// <summary>
    /// If read = true we are decoding (reading)
    /// If read = false we are encoding (writing)
    /// </summary>
    public Base64Stream(System.IO.Stream stream, bool read)
    {
      m_BaseStream = stream;
      if(read)
      {
        m_IOstate = Base64Stream.StreamMode.Reading;
      }
      else
      {
        m_IOstate = Base64Stream.StreamMode.Writing;
      }
    }

    /// <summary>
    /// Encoding with line breaks every (at most) lineLen
    /// </summary>
    public Base64Stream(System.IO.Stream stream, int lineLen)
    {
      m_BaseStream = stream;
      m_IOstate = Base64Stream.StreamMode.Writing;
      m_LineBreakMax = lineLen;
    }



    // Stream methods

    public override void Close()
    {
      if(!disposed)
      {
        ((System.IDisposable)this).Dispose();
      }
    }

    ~Base64Stream()
    {
      disposed = true;
    }

    void System.IDisposable.Dispose()
    {
      if(!disposed)
      {
        Flush();

        m_BaseStream = null;
        disposed = true;
      }
    }

    public override bool CanRead
    {
      get
      {
        if(m_IOstate == Base64Stream.StreamMode.None)
        {
          return m_BaseStream.CanRead;
        }
        return m_IOstate == Base64Stream.StreamMode.Reading;
      }
    }

    public override bool CanWrite
    {
      get
      {
        if(m_IOstate == Base64Stream.StreamMode.None)
        {
          return m_BaseStream.CanWrite;
        }
        return m_IOstate == Base64Stream.StreamMode.Writing;
      }
    }

    public override bool CanSeek
    {
      get
      {
        return false;
      }
    }

    public override long Length
    {
      get
      {
        switch(m_IOstate)
        {
          case Base64Stream.StreamMode.Reading:
            return ((m_origByteLength == 0) ? ((m_BaseStream.Length *
              3)/4) : m_origByteLength);

          case Base64Stream.StreamMode.Writing:
            return  ((m_origByteLength == 0) ? ((m_BaseStream.Length *
              4)/3) : m_origByteLength);
        }
        throw new System.NotSupportedException();
      }
    }

    public override long Position
    {
      get
      {
        throw new System.NotSupportedException();
      }
      set
      {
        throw new System.NotSupportedException();
      }
    }



    public override void Flush()
    {
      if(disposed)
      {
        throw new System.ObjectDisposedException("Stream object disposed.");
      }

  		// If nothing in buffer
      if(m_bufferFilledCount == -1) {  return; }

      switch(m_IOstate)
      {
        default:
          //do nothing
          break;

        case Base64Stream.StreamMode.Writing:
          //flush the base64 encode
          EncodeFinish();
          m_bufferFilledCount = -1;
          break;

        case Base64Stream.StreamMode.Reading:
          // go back to the characters of the group still left in buffer; the bytes of it
          // already read are skipped when it is decoded again
          if(m_BaseStream.CanSeek)
          {
            m_BaseStream.Position = m_BaseStream.Position - m_groupCharCount;
            m_skipCount = m_decodeBufferPosition;
            m_bufferFilledCount = -1;
          }
          break;
      }
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      if(disposed)
      {
        throw new System.ObjectDisposedException("Stream object disposed.");
      }

      if(m_IOstate == Base64Stream.StreamMode.Reading)
      {
        throw new System.InvalidOperationException(
          "Cannot mix Reading and Writing.");
      }

      // Set writing state if unset
      if(m_IOstate == Base64Stream.StreamMode.None)
      {
        if(m_BaseStream.CanWrite == false)
        {
          throw new System.InvalidOperationException(
            "Base stream is not writable.");
        }
        m_IOstate = Base64Stream.StreamMode.Writing;
      }

      if((offset + count) > buffer.Length)
      {
        throw new System.ArgumentException("Buffer length exceeded.");
      }

      for(int i=offset; i<(offset + count); i++)
      {
        EncodeByte(buffer[i]);
      }
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      if(disposed)
      {
        throw new System.ObjectDisposedException("Stream object disposed.");
      }

      if(m_IOstate == Base64Stream.StreamMode.Writing)
      {
        throw new System.InvalidOperationException(
          "Cannot mix Reading and Writing.");
      }

      // Set reading state if unset
      if(m_IOstate == Base64Stream.StreamMode.None)
      {
        if(m_BaseStream.CanRead == false)
        {
          throw new System.InvalidOperationException(
            "Base stream is not readable.");
        }
        m_IOstate = Base64Stream.StreamMode.Reading;
      }

      int i=0;

      while(count > i)
      {
        int x = DecodeByte();
        if(x==-1) {  break; }

        buffer[offset + i++] = (byte)x;
        m_origByteLength++;
      }

      return i;
    }

    public override long Seek(long offset, System.IO.SeekOrigin origin)
    {
      throw new System.NotSupportedException();
    }

    public override void SetLength(long value)
    {
      throw new System.NotSupportedException();
    }



    /// <summary>
    /// Non-public IO methods
    /// </summary>
    private int DecodeByte()
    {
      // Is internal buffer empty?
      if(m_bufferFilledCount == -1)
      {
				uint piece     =  0;
        int  validBits = 0;
        m_groupCharCount = 0;

        // Fill piece initially
				for(;;)
        {
					int decodeBufferFill = m_BaseStream.Read(m_base64Buffer, 0, (24-
            validBits)/6);

					// Nothing to decode anymore.
					if(decodeBufferFill == 0) {  break; }
					m_groupCharCount += decodeBufferFill;

					// Copy bytes in filled amount to piece
					for (int j=0; j<decodeBufferFill; j++)
          {
            uint idx = Base64Decode(m_base64Buffer[j], Strict);

            // Char read in is not Base64 data, in this case Base64Decode returns 65535
            if(idx == 65535) { continue; }

						// Store new, decoded idx in valid bits range of piece
						piece <<= 6;
						piece  |= (byte)idx;
						validBits += 6;
					}

					// Exit loop when filled
					if(validBits == 24) {  break; }
				}

				// Shift remaining invalid bits away
			 	piece <<= (24 - validBits);

				// calc bytes to write out to internal buffer
				m_bufferFilledCount = (validBits /8);

				// Return -1 if empty
				if (m_bufferFilledCount == 0)
        {
					m_bufferFilledCount = -1;
					return -1;
				}

				// Extract bytes
				for(int i=0; i<m_bufferFilledCount; i++)
        {
					m_buffer[i] = (byte)((piece & 0x00FF0000) >> 16);
					piece <<= 8;
				}

				// Set read position for next call to next place
				m_decodeBufferPosition = m_skipCount;
				m_skipCount = 0;
			}

      // Return top of internal buffer
      int retVal = m_buffer[m_decodeBufferPosition++];

      //reached pos real end?
		   if(m_decodeBufferPosition >= m_bufferFilledCount)
         m_bufferFilledCount = -1;

      return retVal;
    }


    private void EncodeByte(byte b)
    {
      if(m_bufferFilledCount == -1)
      {
        m_bufferFilledCount = 0;
      }

      m_buffer[m_bufferFilledCount++] = b;

  		// If buffer is full, call EncodeFinalize to make sure the base64 data
      // is completly written out to the base stream
  		if(m_bufferFilledCount >= 3)
      {
        EncodeFinalize(false);
  			m_bufferFilledCount = -1;
      }
   }

   private void EncodeFinalize(bool finalize)
   {
     if(m_bufferFilledCount > 0)
     {
  		  uint piece = 0;

        for(int i=0; i<3; i++)
        {
          if(i < m_bufferFilledCount) piece |= m_buffer[i];
          piece <<=8;
        }

        byte[] werte = new byte[4];

        int e=0;
        for(; e<= m_bufferFilledCount; e++)
        {
          byte xTemp = (byte)(piece >> 26);
          werte[e] = m_Base64Table[xTemp];
          piece <<= 6;
        }

        if(finalize)
        {
          //bytesInBuffer must be "-1 + 1" => 0, "0 + 1" => 1, etc.
          int anzAbschl = (4-(m_bufferFilledCount ==-1 ? 0 :
            m_bufferFilledCount) -1);

          for(int x=0;x<anzAbschl; x++)
          {
            werte[e+x] = 61; //since 61 is "=", abschl is "=" shrinked by one or
			       // two or whatever
          }
        }

        // Insert line break after so many chars
        if(m_LineBreakMax > 0 && m_lineCount + werte.Length >= m_LineBreakMax)
        {
          byte[] tmp = new byte[werte.Length + m_EOL.Length];
          int breakPos = m_LineBreakMax - m_lineCount;

          // Copy part fitting the current line
          System.Array.Copy(werte, 0, tmp, 0, breakPos);
          // Append line break bytes
          System.Array.Copy(m_EOL, 0, tmp, breakPos, m_EOL.Length);
          // Append rest
          System.Array.Copy(werte, breakPos, tmp, breakPos + m_EOL.Length, werte.Length-breakPos);

          // Fresh line holding the characters carried over the break
          m_lineCount = werte.Length - breakPos;
          // Switch to stuffed array
          werte = tmp;
        }
        else
        {
          m_lineCount += werte.Length;
        }

        // Flush all this
        m_BaseStream.Write(werte, 0, werte.Length);
      }

    }

    private void EncodeFinish()
    {
      if(m_bufferFilledCount != -1)
      {
        EncodeFinalize(true);
        m_bufferFilledCount = -1;
      }
    }

    static private uint Base64Decode(byte bString, bool strict)
    {
      if(bString >= 'A' && bString <= 'Z')
      {
        return (uint)(bString - 'A');
      }
      else if (bString >= 'a' && bString <= 'z')
      {
      		return (uint)(bString - 'a' + 26);
      }
      else if (bString >= '0' && bString <= '9')
      {
        return (uint)(bString - '0' + 52);
      }
      else if (bString == '+')
      {
        return 62;
      }
      else if (bString == '/')
      {
        return 63;
      }

      // Unknown identifier, should we check if it's at least a control code, to save
      // some time?
      switch(bString)
      {
        case 32:  //ws
        case 9:   //tab
        case 13:  //cr
        case 10:  //lf
        case 61:  //=
          return 65535;
      }

      if(strict)
      {
        throw new System.FormatException(RalviRio.Common.IO.SR.Base64InvalidCharacter);
      }

      // Invalid character!
      return 65535;
    }

    /// <summary>
    /// The base stream being read/written from/do
    /// </summary>
    private System.IO.Stream m_BaseStream;


    /// <summary>
    /// Possible Stream States
    /// </summary>
    private enum StreamMode : byte
    {
      None = 0,
      Reading = 1,
      Writing = 2
    }

    /// <summary>
    /// Current IO state of this stream
    /// </summary>
    private Base64Stream.StreamMode m_IOstate;

    /// <summary>
    /// Set once the stream has been disposed
    /// </summary>
    private bool disposed;

    /// <summary>
    /// ENCODE: Line length max for line breaks
    /// </summary>
    private int     m_LineBreakMax = 0;
    private byte[]  m_EOL = new byte[] { 13, 10 };    // CR,LF

    /// <summary>
    /// ENCODE: Number of chars written to the current line
    /// </summary>
    private int     m_lineCount = 0;

    /// <summary>
    /// Decoder member
    /// </summary>
    private byte[] m_base64Buffer = new byte[4];

    /// <summary>
    /// Buffer member, used for decoding and encoding
    /// Contains 1, 2 or 3 bytes - each operation must save the remaining bytes in this
    /// buffer and do a next iteration
    /// </summary>
    private byte[] m_buffer = new byte[3];

    /// <summary>
    /// Defines how many bytes of the m_buffer are filled with data, in the range [0 ... 3]
    /// If the value is -1 on the other hand, it's considered empty
    /// </summary>
    private int  m_bufferFilledCount = -1;
    private int  m_decodeBufferPosition = 0;

    /// <summary>
    /// DECODE: Characters read from the base stream for the group in m_buffer, and bytes of that
    /// group to skip when Flush has given it back to the base stream
    /// </summary>
    private int  m_groupCharCount = 0;
    private int  m_skipCount = 0;

    // Number of bytes read so far, used as length once known
    private int  m_origByteLength = 0;

    /// <summary>
    /// If true, invalid characters throw a FormatException while decoding
    /// </summary>
    public bool Strict = true;

    private static byte[] m_Base64Table = new byte[]
    {
      // 0 ~ 25
      (byte)'A', (byte)'B', (byte)'C', (byte)'D', (byte)'E', (byte)'F', (byte)'G',
      (byte)'H', (byte)'I', (byte)'J', (byte)'K', (byte)'L', (byte)'M', (byte)'N',
      (byte)'O', (byte)'P', (byte)'Q', (byte)'R', (byte)'S', (byte)'T', (byte)'U',
      (byte)'V', (byte)'W', (byte)'X', (byte)'Y', (byte)'Z',
      // 26 ~ 51
      (byte)'a', (byte)'b', (byte)'c', (byte)'d', (byte)'e', (byte)'f', (byte)'g',
      (byte)'h', (byte)'i', (byte)'j', (byte)'k', (byte)'l', (byte)'m', (byte)'n',
      (byte)'o', (byte)'p', (byte)'q', (byte)'r', (byte)'s', (byte)'t', (byte)'u',
      (byte)'v', (byte)'w', (byte)'x', (byte)'y', (byte)'z',
      // 52 ~ 61
      (byte)'0', (byte)'1', (byte)'2', (byte)'3', (byte)'4', (byte)'5', (byte)'6',
      (byte)'7', (byte)'8', (byte)'9',
      // 62, 63
      (byte)'+', (byte)'/'
    };

  }
}
