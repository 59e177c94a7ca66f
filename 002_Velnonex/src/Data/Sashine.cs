/*
 * Holds one quoted price level with its volume, order count, remark, position index and a
 * visibility flag. Every value has a setter except the index, which only the constructor or Import
 * sets.
 */
using System;
using Cyritia.Data;

namespace Velnonex.Data {
//気配値
public class Sashine
{
	private int _price; //値段
	private int _volume; //数量
	private int _orderCount; //注文数
	private  int _index; //index
	private SashineRemark _remark; //備考
	private bool _visible; //表示するか否か

	/// <summary>
	/// Leaves every field at its default value; Clone relies on this before Import overwrites all
	/// six fields.
	/// </summary>
	public Sashine() {}
	public Sashine(int price, int volume,int index) {
		this._price = price;
		this._volume = volume;
		this._index=index;
		this._orderCount=0;
		this._remark=SashineRemark.None;
		this._visible=false;
	}
	public int Index { get{ return _index; }}
	public int Price { get {return this._price;} set {this._price = value;} }
	public int Volume { get {return this._volume;} set {this._volume = value;} }
	public bool Visible { get {return this._visible;} set{this._visible=value;}}
	public int OrderCount { get {return this._orderCount;} set {this._orderCount = value;} }
	public SashineRemark Remark { get {return this._remark;} set {this._remark = value;} }
	public void Import(Sashine src)
	{
		_price=src._price;
		_volume=src._volume;
		_orderCount=src._orderCount;
		_remark=src._remark;
		_index=src._index;
		_visible=src._visible;
	}
	public Sashine Clone()
	{
		Sashine s=new Sashine();
		s.Import(this);
		return s;
	}
}
}
