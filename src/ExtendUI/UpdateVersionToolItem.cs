/*
 * Toolbar item exposing one Boolean, Active, under a key-value coding name so that bindings can
 * observe it; the setter wraps the assignment in WillChangeValue and DidChangeValue, which is what
 * lets observers see each change.
 */
using System;
using AppKit;
using Foundation;

namespace Web3Tool.ExtendUI
{
    /// <summary>
    /// 主窗口工具栏的"版本更新"按钮, Active = true 表示检测到新版本
    /// </summary>
    [Register("UpdateVersionToolItem")]
    public class UpdateVersionToolItem : NSToolbarItem
    {
        private bool active;

        public UpdateVersionToolItem()
        {
        }

        public UpdateVersionToolItem(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// 是否有新版本
        /// </summary>
        [Export("Active")]
        public bool Active
        {
            get { return active; }
            set
            {
                WillChangeValue("Active");
                active = value;
                DidChangeValue("Active");
            }
        }
    }
}
