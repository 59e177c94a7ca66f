/*
 * Fills or outlines a rectangle with rounded corners of a given radius, using GDI+ pies, arcs,
 * rectangles and lines.
 */
using System.Drawing;

namespace Velnonex.Drawing {
public static class RoundRectUtil
{
	public static void Fill(Graphics g,Brush b,Rectangle rect,int radius)
	{
		// Four quarter pies cover the corners, a full-width band covers the middle, and two strips
		// between the pies cover the top and bottom edges. radius*2 must not exceed the width or
		// the height.
		int diam=radius*2;
		g.FillPie(b,rect.Left,rect.Top,diam,diam,180,90);
		g.FillRectangle(b,rect.Left+radius,rect.Top,rect.Width-diam,radius);
		// Right and bottom corners sit one pixel further in, matching the arc positions Draw uses.
		g.FillPie(b,rect.Right-diam-1,rect.Top,diam,diam,270,90);
		g.FillRectangle(b,rect.Left,rect.Top+radius,rect.Width,rect.Height-diam);
		g.FillPie(b,rect.Left,rect.Bottom-diam-1,diam,diam,90,90);
		g.FillRectangle(b,rect.Left+radius,rect.Bottom-radius,rect.Width-diam,radius);
		g.FillPie(b,rect.Right-diam-1,rect.Bottom-diam-1,diam,diam,0,90);
	}
	public static void Draw(Graphics g,Pen p,Rectangle rect,int radius)
	{
		int diam=radius*2;
		g.DrawArc(p,rect.Left,rect.Top,diam,diam,180,90);
		g.DrawLine(p,rect.Left+radius,rect.Top,rect.Right-radius,rect.Top);
		g.DrawArc(p,rect.Right-diam-1,rect.Top,diam,diam,270,90);
		g.DrawLine(p,rect.Left,rect.Top+radius,rect.Left,rect.Bottom-radius);
		g.DrawLine(p,rect.Right,rect.Top+radius,rect.Right,rect.Bottom-radius);
		g.DrawArc(p,rect.Left,rect.Bottom-diam-1,diam,diam,90,90);
		g.DrawLine(p,rect.Left+radius,rect.Bottom,rect.Right-radius,rect.Bottom);
		g.DrawArc(p,rect.Right-diam-1,rect.Bottom-diam-1,diam,diam,0,90);
	}
}
}
