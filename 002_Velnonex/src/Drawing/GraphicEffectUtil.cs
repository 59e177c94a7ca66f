/*
 * Triangle-wave helpers that map a position within a cycle to a value between -amp and amp.
 */
using Velnonex.Chart;

namespace Velnonex.Drawing {
public static class GraphicEffectUtil
{
	//「cycleまわりをおこなうampplitudeの値」をひねり出す。
	public static int LinearZigZag(int cycle,int current,int amp)
	{
		current%=cycle;
		int quat=cycle>>2;
		// Example with cycle 40 and amp 10: current 5 gives 5, 10 gives 10 and 25 gives -5.
		int temp=amp*(current%quat)/quat;
		if(current<quat){
			return temp;
		}
		if(current<quat*2){
			return amp-temp;
		}
		if(current<quat*3){
			return -temp;
		}
		return -amp+temp;
	}
	public static float LinearZigZagF(float cycle,float current,float amp)
	{
		float quat=cycle/4;
		if(current<quat){
			return amp*(current/quat);
		}
		if(current<quat*3){
			return amp*((quat*2-current)/quat);
		}
		return amp*((current-quat*4)/quat);
	}
}
}
