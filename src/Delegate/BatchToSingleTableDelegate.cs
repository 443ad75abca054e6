/*
 * Empty placeholder class with only a default constructor.
 */
using System;
namespace Web3Tool.Delegate
{
    public class BatchToSingleTableDelegate
    {
        public BatchToSingleTableDelegate()
        {
        }
    }
}
