using System;
using System.Collections.Generic;

namespace LFStudio
{
    /// <summary>
    /// Описание команд LF2 для автодополнения и сворачивания, читается из main.xml.
    /// </summary>
    [Serializable()]
    public class SettingsStore
    {
        public List<Frame> Frames = new List<Frame>();

        /// <summary>
        /// A top-level block, such as &lt;frame&gt; ... &lt;frame_end&gt;.
        /// </summary>
        public class Frame
        {
            public string init_tag;
            public string close_tag;
            /// <summary>
            /// True when the init tag line also carries the block's number and name.
            /// </summary>
            public bool content_in_init_tag;
            public List<List<string>> body = new List<List<string>>();
            public List<FrameDesc> subframes = new List<FrameDesc>();
        }

        /// <summary>
        /// A block inside a frame, such as bdy: ... bdy_end:.
        /// </summary>
        public class FrameDesc
        {
            public string init_tag;
            public string close_tag;
            public List<List<string>> body = new List<List<string>>();
        }
    }
}
