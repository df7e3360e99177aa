using st;
using cysafen;
using System.Windows.Forms;
namespace st {
}
