/*
 * Represents chart axis step sizes as 1, 2.5 or 5 times a power of ten, with a sentinel power that
 * stands for zero. FromFloor picks a unit for a raw value, and Increment and Decrement walk the
 * 1-2.5-5 ladder. ToValue turns a unit back into a number, and the short-string methods print
 * numbers with a K, M or B suffix.
 */
using System;
using System.Drawing.Drawing2D;
using Velnonex.Data;
using Cyritia.Hermes;
using Velnonex.Script;
using Velnonex.Forms;

namespace Velnonex.Chart
{
	//
	//グラフのY軸(左右どちらでも)とすこしひっかかっているのでここでやる
	//
	public struct GraphScaleUnit
	{
		/// <summary>
		/// Sentinel power: a unit with this power is zero, whatever its type.
		/// </summary>
		const int MINPOWER=-100;

		public ScaleType type;
		public int power;
		public GraphScaleUnit(ScaleType t,int p){
			type=t;power=p;
		}
		public double ToValue(){
			if(power==MINPOWER)
				return 0;
			double v=ScaleTypeToDouble(type);
			// Scales by multiplying or dividing by ten repeatedly; for example, _25 with power -1
			// gives 0.25.
			if(power>=0){
				for(int i=0;i<power;++i)
					v*=10.0;
			}else{
				for(int i=0;i<-power;++i)
					v/=10.0;
			}
			return v;
		}
		public string ToShortString(){
			int p=power;
			char c='\0';
			if(p==MINPOWER)
				return "0";
			// Powers 4 and 5 use K with three taken off, so 2.5 at power 4 (25000) prints as 25K.
			// Power 3 stays plain, for example 5000.
			if(p>=9){
				p-=9;c='B';
			}else if(p>=6){
				p-=6;c='M';
			}else if(p>=4){
				p-=3;c='K';
			}
			if(c!='\0'){
				GraphScaleUnit s=new GraphScaleUnit(type,p);
				double v=s.ToValue();
				return v.ToString()+c;
			}else{
				GraphScaleUnit s=new GraphScaleUnit(type,p);
				return s.ToValue().ToString();
			}
		}
		//
		//切り下げ値を基準とする
		//
		static public GraphScaleUnit FromFloor(double value)
		{
			GraphScaleUnit s;
			s=new GraphScaleUnit();
			if(value==0){
				s.power=MINPOWER;return s;
			}
			// The fractional part of log10 picks the mantissa. For 150 the power is 2 and the
			// fraction is 0.18, so the unit is 2.5×100=250. For 700 the fraction is 0.85, so the
			// unit is 1×1000.
			double lval=Math.Log10(value);
			s.power=(int)Math.Floor(lval);
			lval-=s.power;
			if(lval<0.397){
				s.type=ScaleType._25;
			}else if(lval<0.699){
				s.type=ScaleType._5;
			}else{
				s.type=ScaleType._1;s.power=s.power+1;
			}
			return s;
		}
		public bool Eq(GraphScaleUnit s){
			return power==s.power && type==s.type;
		}
		//
		// increment and decrement
		//
		public GraphScaleUnit Increment()
		{
			// Zero stays zero, because the result keeps the sentinel power.
			if(power==MINPOWER)
				 return new GraphScaleUnit(ScaleType._1,power);
			switch(type){
			case ScaleType._1:
				return new GraphScaleUnit(ScaleType._25,power);
			case ScaleType._25:
				return new GraphScaleUnit(ScaleType._5,power);
			default:
				return new GraphScaleUnit(ScaleType._1,power+1);
			}
		}
		public GraphScaleUnit Decrement()
		{
			if(power==MINPOWER)
				 return new GraphScaleUnit(ScaleType._1,power);
			switch(type){
			case ScaleType._1:
				// Stepping down from 1 crosses a decade, so 100 becomes 5×10=50.
				return new GraphScaleUnit(ScaleType._5,power-1);
			case ScaleType._25:
				return new GraphScaleUnit(ScaleType._1,power);
			default:
				return new GraphScaleUnit(ScaleType._25,power);
			}
		}

		static public double ScaleTypeToDouble(ScaleType type)
		{
			switch(type){
			case ScaleType._1:
				return 1;
			case ScaleType._25:
				return 2.5;
			case ScaleType._5:
				return 5;
			}
			return 0;
		}
		public static string GetShortString(double value)
		{
			char c='\0';
			if(value>=1000000000){
				value/=1000000000;
				c='B';
			}else if(value>=1000000){
				value/=1000000;
				c='M';
			}else if(value>=10000){
				value/=1000;
				c='K';
			}
			if(c!='\0'){
				return String.Format("{0:F0}{1}",value,c);	
			}else{
				return value.ToString();
			}
		}
	}
}
