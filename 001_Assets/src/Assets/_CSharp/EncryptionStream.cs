/*
 * Wraps another stream and XORs each byte with a fixed key as it passes, so the same wrapper
 * encodes on Write and decodes on Read, because XOR with the same value undoes itself. Seek,
 * length, position and flush go straight to the inner stream, so byte offsets match in both.
 */
using UnityEngine;
using System.IO;
using System.Security.Cryptography;

// 暗号のためのストリーム
public class EncryptionStream : Stream
{

    private static int KEY = 107;

	private Stream stream;

	public EncryptionStream(Stream st)
	{
		stream = st;
	}


	public override int Read(byte[] buffer, int offset, int count)
	{
		// Only the readCount bytes actually filled are XORed; a short read, or 0 at end of stream,
		// leaves the rest of the buffer untouched.
		int readCount = stream.Read(buffer, offset, count);
		if (count > 0)
		{
			for (int i = offset; i < offset + readCount; i++)
			{
				buffer[i] = (byte)(buffer[i] ^ KEY);
			}
		}
		return readCount;
	}

	public override void Write(byte[] buffer, int offset, int count)
	{
		byte[] data = new byte[count];	// 呼び出し元のバッファは書き換えない
		if (count > 0)
		{
			for (int i = offset; i < offset + count; i++)
			{
				data[i - offset] = (byte)(buffer[i] ^ KEY);
			}
		}
		stream.Write(data, 0, count);
	}

	// Implement - Stream interface proxy
	public override bool CanRead { get { return stream.CanRead; } }
	public override bool CanWrite { get { return stream.CanWrite; } }
	public override long Length { get { return stream.Length; } }
	public override long Position { get { return stream.Position; } set { stream.Position = value; } }

	public override void Flush() { stream.Flush(); }
	public override long Seek(long offset, SeekOrigin origin) { return stream.Seek(offset, origin); }
	public override void SetLength(long value) { stream.SetLength(value); }
    public override bool CanSeek { get { return stream.CanSeek; } }


}
