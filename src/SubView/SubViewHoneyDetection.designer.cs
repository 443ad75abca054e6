using System.CodeDom.Compiler;
using Foundation;

namespace Web3Tool.SubView
{
    partial class SubViewHoneyDetection
    {
        void ReleaseDesignerOutlets ()
        {
        }
    }
}
