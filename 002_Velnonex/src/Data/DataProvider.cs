// 名前空間 Velnonex.Data.DataProvider は時間足・月足のプロバイダが using するだけで、型はありません。
namespace Velnonex.Data.DataProvider {
}
