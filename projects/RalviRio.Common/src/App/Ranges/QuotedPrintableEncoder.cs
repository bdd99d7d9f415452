using System;
using System.IO;

using RalviRio.Common.IO;


namespace App.Ranges
{

	/// <summary>
	/// QuotedPrintable encoding as defined in RFC 2045 Section 6.7
	/// </summary>
	public class QuotedPrintableEncoder
    : TransferEncoder
	{

    /// <summary>
    /// Maximum length of an encoded line
    /// </summary>
    private const int maxLineLength = 75;

    /// <summary>
    /// Encodes a stream.
    /// </summary>
    /// <param name="fromStream">Stream to encode</param>
    /// <param name="toStream">The stream to write into</param>
    public override void Encode(System.IO.Stream fromStream, System.IO.Stream toStream)
    {
      int currentLineLength = 0;
      byte[] buffer = new byte[3];
      int buffererPosition = 0;

      int b = fromStream.ReadByte();
      while(b != -1)
      {
        byte byteToEncode = (byte)b;
        bool wasSoftLineBreak = false;
        if(byteToEncode == 13) //CARRIAGE RETURN (CR)
        {
          int prevByte = -1;
          if(buffererPosition >0) prevByte = buffer[buffererPosition - 1];

          int nextByte = fromStream.ReadByte();
          if(nextByte != -1) fromStream.Seek(-1, System.IO.SeekOrigin.Current);

          if(prevByte != 32 && nextByte == 10) //LINE FEED
          {
            buffer[0] = 0x0D; //CARRIAGE RETURN
            buffer[1] = 0x0A; //LINE FEED
            buffererPosition = 2;
            //advance on original stream
            fromStream.ReadByte(); //read the LF
            wasSoftLineBreak = true;
          }
          else
          {
            buffer[0] = 0x3D; //EQUALS SIGN
            buffer[1] = 0x30; //DIGIT ZERO
            buffer[2] = 0x44; //LATIN CAPITAL LETTER D
            buffererPosition = 3;
          }
        }
        else if(byteToEncode < 32 || byteToEncode >= 126 || byteToEncode == 61 )
        {
          buffer[0] = 0x3D; //EQUALS SIGN
          buffer[1] = (byte)hexDigits[(byteToEncode & 240) >> 4];
          buffer[2] = (byte)hexDigits[byteToEncode & 15];
          buffererPosition = 3;
        }
        else
        {
          buffer[0] = byteToEncode;
          buffererPosition = 1;
        }

  			// If line length exceeded
        if((currentLineLength + buffererPosition) > maxLineLength)
        {
  				// Append line break
          toStream.Write(huechenEck, 0, huechenEck.Length);
          currentLineLength = 0;
        }
        // Append buffer content
        toStream.Write(buffer, 0, buffererPosition);
        currentLineLength = currentLineLength + buffererPosition;

        if(wasSoftLineBreak) currentLineLength = 0;
        b = fromStream.ReadByte();
      }


    }

    /// <summary>
    /// Decodes a stream.
    /// </summary>
    /// <param name="fromStream">Stream to decode</param>
    /// <param name="toStream">The stream to write into</param>
    /// <param name="strict">If true, invalid input will throw an Exception, else
    /// invalid input will be skipped and written through</param>
    public override void Decode(System.IO.Stream fromStream, System.IO.Stream toStream, bool strict)
    {
      byte[] buffer = new byte[2];

      int b = fromStream.ReadByte();
      while(b != -1)
      {
        if(b != 0x3D)//EQUALS SIGN
        {
          //literal char
          toStream.WriteByte((byte)b);
        }
        else
        {

          int peek = fromStream.Read(buffer, 0, 2);

          if(peek == 2)
          {
            if(buffer[0] != 0x0D || buffer[1] != 0x0A)
            {
              char firstNibble  = (char)buffer[0];
              char secondNibble = (char)buffer[1];
              byte firstVal  = HexDigitToInt(firstNibble);
              byte secondVal = HexDigitToInt(secondNibble);

              if(firstVal == 255 || secondVal == 255)
              {
				if(strict)
				{
					if(firstVal == 255)
					{
						throw new System.FormatException(RalviRio.Common.IO.SR.QuotedPrintableInvalidHexCharacter(firstNibble));
					}
					else
					{
						throw new System.FormatException(RalviRio.Common.IO.SR.QuotedPrintableInvalidHexCharacter(secondNibble));
					}
				}
				else
				{
					toStream.WriteByte((byte)b);
					toStream.WriteByte(buffer[0]);
					toStream.WriteByte(buffer[1]);
				}
              }
              else
              {
                byte decodedByte = (byte)((firstVal << 4) + secondVal);
                toStream.WriteByte(decodedByte);
              }
            }
          }
          else
          {
            if(strict)
            {
              throw new System.FormatException(
                RalviRio.Common.IO.SR.QuotedPrintableInvalidEqNotFollowed);
            }
            else
            {
              toStream.WriteByte((byte)b);
			  			if(peek == 1) toStream.WriteByte(buffer[0]);
            }
          }
        }
        b = fromStream.ReadByte();
      }
    }

    private byte HexDigitToInt(char hexDigit)
    {
      for(byte i =0; i < 16; i++)
      {
        if(hexDigits[i] == hexDigit) return i;
      }

      //try lowercase after
      for(byte i = 16; i < 22; i++)
      {
        if(hexDigits[i] == hexDigit) return (byte)(i - 6);
      }

      return 255;
    }


    /// <summary>
    /// A soft break as defined in RFC 2045 Section 6.7
    /// </summary>
    private static byte[] huechenEck =
    new byte[]
    {
      0x3D, //EQUALS SIGN
      0x0D, //CARRIAGE RETURN
      0x0A  //LINE FEED
    };

    //0123456789ABCDEF, lower case and digits
    private static char[] hexDigits =
    new char[] {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9',
    'A', 'B', 'C', 'D', 'E', 'F', 'a', 'b', 'c', 'd', 'e', 'f'};

	}
}
