/*
 * Two values; Both and Split alias Reflected, and None and NONE alias NotRefrected.
 */
using Velnonex.Values;




namespace Velnonex.Data {
    
    /// <summary>
    /// 株式分割調整済みかどうかの区別。
    /// </summary>
    public enum SplitReflection{
        Reflected,
        NotRefrected,
        Both = Reflected, Split = Reflected, None = NotRefrected, NONE = NotRefrected
    }

}
