/*
 * Appends raw byte records to a file and can read the whole file back into Data. AddData calls
 * Write directly, without Save's lock, access wait or AllowSave check; Read runs only through
 * SafeFile's Load.
 */
using System.IO;


namespace solneVo
{
	public class wWritter : SafeFile
	{
		byte[] lastDataRecord
		{
			set { _lastDataRecord = value;}
			get { return _lastDataRecord;}
		}
		byte[] _lastDataRecord;

		public  byte[] Data
		{
			set { _data = value;}
			get { return _data;}
		}
		byte[] _data;

		public void AddData(byte[] data)
		{
			lastDataRecord = data;
			Write();
		}
		public wWritter(string fileName) : base(fileName)
		{
			FileName = fileName; 
		}

		protected override void Read()
		{
			using(FileStream fs = new FileStream(FileName,FileMode.Open,FileAccess.Read))
			{
				using (BinaryReader br  = new BinaryReader(fs))
				{
					// The array is sized to the stream length, so Data holds the whole file.
					int l = (int)br.BaseStream.Length;
					Data = new byte[l];
					for (int i = 0; i < l; i++)
						Data[i] = br.ReadByte();
				}
			}
		}

		protected override void Write()
		{
			if (lastDataRecord != null)
			{
				using(FileStream fs = new FileStream(FileName,FileMode.Append,FileAccess.Write))
				{
					using (BinaryWriter bw  = new BinaryWriter(fs))
					{
						bw.Write(lastDataRecord);
						bw.Flush();
						bw.Close();
						lastDataRecord = null;
					}
				}
			}
		}
	}
}
