/*
 * Fills a triangle that points left or right inside a rectangle, one row at a time, with the rows
 * mirrored around the middle row. Single pixels, and in smooth mode the row ends, are set with the
 * GDI SetPixel function on the device context. Longer spans are drawn as GDI+ lines.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Velnonex.Drawing {
public static class TriangleUtil
{
	public enum Direction {
		Left,Right
	}
	[DllImport("gdi32.dll")]
	public static extern uint SetPixel(IntPtr hDC,int x,int y,uint colorref);

	public static void Fill(Graphics g,Rectangle rect,Color color,Direction dir)
	{
		FillMain(g,rect,color,dir,false,0);
	}
	public static void FillSmooth(Graphics g,Rectangle rect,Color color,Color back,Direction dir)
	{
		// Row ends get the halfway mix of back and color, which softens the slanted edge.
		uint c2=DrawingUtil.ToCOLORREF(DrawingUtil.ProportionalColor(back,color,0.5));
		FillMain(g,rect,color,dir,true,c2);
	}
	static void FillMain(Graphics g,Rectangle rect,Color color,Direction dir,
		bool smooth,uint smoothcolor)
	{
		bool isOdd=(rect.Height&1)!=0;
		int n=(rect.Height+1)/2;
		Pen pen=new Pen(color);
		uint crf=DrawingUtil.ToCOLORREF(color);

		int dd=(n-1)/2;
		for(int i=0;i<n;++i){
			// Row length grows from 1 at the tip rows to Width at the middle. With height 5 and
			// width 5, n=3 and the rows have lengths 1, 3 and 5.
			int endPan=1+((rect.Width-1)*i+dd)/(n-1);
			int x1=(dir==Direction.Left) ? rect.Right-endPan:rect.Left;
			int x2=(dir==Direction.Left) ? rect.Right-1: rect.Left+endPan-1;

			DrawHLine(g,x1,rect.Top+i,x2,pen,crf,smooth,smoothcolor);
			// With an odd height the middle row is its own mirror, so it is drawn only once.
			if(i<n-1 || !isOdd)
				DrawHLine(g,x1,rect.Bottom-i-1,x2,pen,crf,smooth,smoothcolor);
		}
		pen.Dispose();
	}
	static void DrawHLine(Graphics g,int x1,int y,int x2,Pen pen,uint colorref,
		bool smooth,uint smoothcolor)
	{
		bool useClassic= smooth || (x1==x2);
		IntPtr hdc=useClassic? g.GetHdc():IntPtr.Zero;

		if(smooth){
			if(x1==x2){
				SetPixel(hdc,x1,y,smoothcolor);
			}else if(x1+1==x2){
				SetPixel(hdc,x1,y,smoothcolor);
				SetPixel(hdc,x2,y,smoothcolor);
			}else if(x1+2==x2){
				SetPixel(hdc,x1,y,smoothcolor);
				SetPixel(hdc,x1+1,y,colorref);
				SetPixel(hdc,x2,y,smoothcolor);
			}else{
				SetPixel(hdc,x1,y,smoothcolor);
				SetPixel(hdc,x2,y,smoothcolor);
				// The device context must be released before GDI+ drawing resumes; clearing
				// useClassic stops a second release below.
				g.ReleaseHdc(hdc);
				useClassic=false;
				g.DrawLine(pen,x1+1,y,x2-1,y);
			}
		}else if(x1==x2){
			SetPixel(hdc,x1,y,colorref);
		}else{
			g.DrawLine(pen,x1,y,x2,y);
		}
		if(useClassic)
			g.ReleaseHdc(hdc);
	}
}
}
