/*
 * Builds a PDF with one page per JPEG, each showing its image at its pixel size. Objects are
 * written as text through an auto-flushing StreamWriter, and each JPEG's bytes are copied
 * unchanged as a DCTDecode image stream. Before each object is written, its byte offset is taken
 * from the FileStream position and added to a list. The list order is the object numbering, and
 * the cross-reference table and trailer written last are built from it. Objects 1 and 2 are the
 * catalog and page tree. Each image then adds four objects: page, image, content stream and that
 * stream's length.
 */
using System;
using System.IO;
using System.Collections.Generic;

using System.Drawing;

namespace Alvefen.MferViewer.Drawing
{
    /// <summary>
    /// PDF関連のユーティリティ
    /// </summary>
    internal class PDF
    {
        /// <summary>
        /// Exchanges the two bytes; for example, 0x1234 becomes 0x3412.
        /// </summary>
        private ushort SwapEndian(ushort S)
        {
            return (ushort)(((S & 0xff) << 8) | ((S & 0xff00) >> 8));
        }

        /// <summary>
        /// ストリームを複製
        /// </summary>
        /// <param name="src"></param>
        /// <param name="dst"></param>
        /// <returns></returns>
        private bool CopyStream(FileStream src, FileStream dst)
        {
            // Copies the whole source from its start, whatever its current position, and then puts
            // that position back. The bytes land at the destination's current position.
            long before = src.Position;

            src.Seek(0, SeekOrigin.Begin);

            byte[] Buffer = new byte[src.Length];
            src.Read(Buffer, 0, Buffer.Length);

            dst.Write(Buffer, 0, Buffer.Length);
            src.Seek(before, SeekOrigin.Begin);

            dst.Flush();

            return true;
        }


        /// <summary>
        /// クロスリファレンス表の書き込み
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="ObjectPosArray"></param>
        private void Write_CrossReferenceTable(StreamWriter writer, List<Int64> ObjectPosArray)
        {
            writer.Write("xref\n");
            // The count includes the free entry 0. The last recorded offset is the xref's own, so
            // it takes that extra slot in the count and gets no entry.
            writer.Write("0 {0:D}\n", ObjectPosArray.Count);
            writer.Write("0000000000 65535 f \n");
            // Example: two objects plus the xref offset give a count of 3, so the header reads "0
            // 3" and entries follow for objects 1 and 2.
            for (int i = 0; i < ObjectPosArray.Count - 1; i++)
            {
                writer.Write("{0:D10} 00000 n \n", ObjectPosArray[i]);
            }
        }


        /// <summary>
        /// Contentsオブジェクトの書き込み
        /// </summary>
        /// <param name="fstream"></param>
        /// <param name="writer"></param>
        /// <param name="ObjectPosArray"></param>
        private void Write_ContentsObject(FileStream fstream, StreamWriter writer, List<Int64> ObjectPosArray, int w, int h)
        {
            // Adds two objects: the content stream and then a number object holding its length.
            // The stream's /Length points ahead to Count + 1 because the size is known only after
            // the stream is written.
            ObjectPosArray.Add(fstream.Position);
            writer.Write("{0:D} 0 obj\n", ObjectPosArray.Count);
            writer.Write("<< /Length {0:D} 0 R >>\n", ObjectPosArray.Count + 1);
            writer.Write("stream\n");

            // The writer flushes every write, so the FileStream position counts all text written.
            Int64 Contents_Size = fstream.Position;

            //座標系の初期化
            writer.Write("q\n");

            //表示サイズ
            writer.Write("{0:D} 0 0 {1:D} 0 0 cm\n", w, h);

            // Im0(キャプションで指定と同一な名前)の画像を描画
            writer.Write("/Im0 Do\n");

            //座標系の終了
            writer.Write("Q\n");

            // Example: for w = 100 and h = 50 the body is "q\n", "100 0 0 50 0 0 cm\n", "/Im0
            // Do\n" and "Q\n", 30 bytes in all. The cm matrix stretches the image's unit square to
            // w by h, so the image fills the MediaBox.
            Contents_Size = fstream.Position - Contents_Size;

            writer.Write("endstream\n");
            writer.Write("endobj\n");
            ObjectPosArray.Add(fstream.Position);
            writer.Write("{0:D} 0 obj\n", ObjectPosArray.Count);
            writer.Write("{0:D}\n", Contents_Size);
            writer.Write("endobj\n");
        }

        /// <summary>
        /// JPEG画像をPDFに変換
        /// </summary>
        /// <param name="jpegFiles"></param>
        /// <param name="SaveName"></param>
        internal void JPGtoPDF(List<string> jpegFiles, string SaveName)
        {
            // AutoFlush keeps fstream.Position equal to the bytes written so far, and every
            // recorded offset depends on that.
            using (var fstream = File.Create(SaveName))
            using (var writer = new StreamWriter(fstream) { AutoFlush = true })
            {
                JPGtoPDF(fstream, writer, jpegFiles, SaveName);
            }
        }

        /// <summary>
        /// JPEG画像をPDFに変換
        /// </summary>
        /// <param name="fstream"></param>
        /// <param name="writer"></param>
        /// <param name="jpegFiles"></param>
        /// <param name="SaveName"></param>
        /// <returns></returns>
        private int JPGtoPDF(FileStream fstream, StreamWriter writer,
            List<string> jpegFiles, string SaveName)
        {
            // Entry n-1 holds the offset of object n. The final entry is the xref table's own
            // offset.
            List<Int64> ObjectPosArray = new List<long>();

            // PDFバージョン宣言
            writer.Write("%PDF-1.2\n");

            // CatalogTree Root
            ObjectPosArray.Add(fstream.Position);
            writer.Write("{0:D} 0 obj\n", ObjectPosArray.Count);
            writer.Write("<<\n");
            writer.Write("/Type /Catalog\n");
            writer.Write("/Pages 2 0 R\n");
            writer.Write(">>\n");
            writer.Write("endobj\n");

            // Pages Tree
            ObjectPosArray.Add(fstream.Position);
            writer.Write("{0:D} 0 obj\n", ObjectPosArray.Count);
            writer.Write("<<\n");
            writer.Write("/Type /Pages\n");
            writer.Write("/Kids [");

            // 画像ファイルオブジェクト番号=ページ表示オブジェクト番号+1
            for (int i = 1; i <= jpegFiles.Count; i++)
            {
                // Each page uses four object numbers starting at 3, so page i is object 4i - 1: 3,
                // 7, 11 and so on.
                writer.Write(" {0:D} 0 R", i * 4 - 1);
            }

            writer.Write(" ]\n");
            writer.Write("/Count {0:D}\n", jpegFiles.Count);
            writer.Write(">>\n");
            writer.Write("endobj\n");

            {
                foreach (string filename in jpegFiles)
                {
                    FileStream jfstream = File.OpenRead(filename);

                    Bitmap bmp = new Bitmap(filename);

                    int width = bmp.Width;
                    int height = bmp.Height;
                    int colordepth = 0;

                    // Page Object
                    ObjectPosArray.Add(fstream.Position);
                    writer.Write("{0:D} 0 obj\n", ObjectPosArray.Count);
                    writer.Write("<<\n");
                    writer.Write("/Type /Page\n");
                    writer.Write("/Parent 2 0 R\n");
                    writer.Write("/Resources\n");
                    writer.Write("<<\n");

                    // XObjectオブジェクトのリソース
                    writer.Write("/XObject << /Im0 {0:D} 0 R >>\n", ObjectPosArray.Count + 1);

                    writer.Write("/ProcSet [ /PDF /ImageC ]\n");
                    writer.Write(">>\n");

                    // MediaBox
                    writer.Write("/MediaBox [ 0 0 {0:D} {1:D} ]\n", width, height);

                    // Contents Object (レイアウト)
                    writer.Write("/Contents {0:D} 0 R\n", ObjectPosArray.Count + 2);
                    writer.Write(">>\n");
                    writer.Write("endobj\n");


                    // XObject Object
                    ObjectPosArray.Add(fstream.Position);
                    writer.Write("{0:D} 0 obj\n", ObjectPosArray.Count);
                    writer.Write("<<\n");
                    writer.Write("/Type /XObject\n");
                    writer.Write("/Subtype /Image\n");
                    writer.Write("/Name /Im0\n");
                    writer.Write("/Width {0:D}\n", width);
                    writer.Write("/Height {0:D}\n", height);
                    writer.Write("/BitsPerComponent 8\n");
                    writer.Write("/Filter [/DCTDecode]\n");
                    if (colordepth == 0)
                    {
                        writer.Write("/ColorSpace /DeviceRGB\n");
                    }
                    else
                    {
                        writer.Write("/ColorSpace /DeviceCMYK\n");
                        writer.Write("/Decode[1 0 1 0 1 0 1 0]\n"); // Adobe製Photoshopで作成したJPEGはこの対応が必要
                    }
                    var fi = new FileInfo(filename);
                    // The stream length is the JPEG file size because CopyStream writes the file's
                    // bytes unchanged.
                    writer.Write("/Length {0:D} >>\n", fi.Length);
                    writer.Write("stream\n");
                    // Flushing here puts the header text into the file before the raw image bytes
                    // go straight to fstream.
                    writer.Flush();

                    if (!CopyStream(jfstream, fstream))
                    {
                        Console.WriteLine("Error : No Memory");
                        return -1;
                    }

                    // The leading newline separates the image bytes from the endstream keyword and
                    // is not counted in /Length.
                    writer.Write("\nendstream\n");
                    writer.Write("endobj\n");


                    // Contents Object
                    Write_ContentsObject(fstream, writer, ObjectPosArray, width, height);



                    jfstream.Dispose();
                    bmp.Dispose();
                }
            }


            // クロスリファレンス
            ObjectPosArray.Add(fstream.Position);
            Write_CrossReferenceTable(writer, ObjectPosArray);

            // trailer
            writer.Write("trailer\n");
            writer.Write("<<\n");
            // /Size is the number of objects plus the free entry 0.
            writer.Write("/Size {0:D}\n", ObjectPosArray.Count);
            writer.Write("/Root 1 0 R\n");
            writer.Write(">>\n");
            writer.Write("startxref\n");
            writer.Write("{0:D}\n", ObjectPosArray[ObjectPosArray.Count - 1]);
            writer.Write("%%EOF\n");

            Console.WriteLine("\nSuccess!");

            return 0;
        }
    }
}
