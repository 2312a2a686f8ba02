using System.IO;
using System.Text;

/// <summary>
/// One in-memory stream for the answer to a message: what the writer puts in is what the reader
/// gives back, from the start.
/// </summary>
public class AIStreamHolder
{
	private readonly MemoryStream stream = new MemoryStream();

	private StreamWriter writer;

	public Cyrotor.AI.Common.IO.Message Message { get; private set; }

	public bool IsUsed
	{
		get
		{
			return this.Message != null;
		}
	}

	public void Use(Cyrotor.AI.Common.IO.Message message)
	{
		this.stream.SetLength(0L);
		this.Message = message;
	}

	/// <summary>
	/// The holder goes back to the pool once the sender has read the answer.
	/// </summary>
	public void Release()
	{
		this.Message = null;
		this.stream.SetLength(0L);
	}

	public TextWriter GetStreamWriter()
	{
		if (this.writer == null)
		{
			this.writer = new StreamWriter(this.stream, new UTF8Encoding(false), 1024, true);
		}

		this.stream.Seek(0L, SeekOrigin.End);
		return this.writer;
	}

	public StreamReader GetStreamReader()
	{
		if (this.writer != null)
		{
			this.writer.Flush();
		}

		return new StreamReader(new MemoryStream(this.stream.ToArray(), false), Encoding.UTF8);
	}
}
