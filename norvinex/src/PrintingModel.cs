/*
 * Holds a user and a list of boxes together, with no behaviour.
 */
namespace norvinex
{
    using System.Collections.Generic;

    public class PrintingModel
    {
        public User user { get; set; }

        public List<Box> boxes { get; set; }
    }
}
