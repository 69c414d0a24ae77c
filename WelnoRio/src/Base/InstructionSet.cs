using System;
using System.Collections.Generic;

namespace WelnoRio.Base
{
    /// <summary>
    /// The measurement instructions of an analyte: steps shown one at a time, and the materials
    /// the manual lists.
    /// </summary>
    [Serializable]
    public class InstructionSet
    {
        public List<Instruction> Steps { get; set; } = new List<Instruction>();

        public List<Material> Materials { get; set; } = new List<Material>();

        public Instruction this[int n]
        {
            get { return Steps[n]; }
        }

        public int Count()
        {
            return Steps.Count;
        }
    }

    /// <summary>
    /// One step of an InstructionSet.
    /// </summary>
    [Serializable]
    public class Instruction
    {
        public string Title { get; set; }

        public string Text { get; set; }
    }

    /// <summary>
    /// One item of the materials and supplies an InstructionSet needs.
    /// </summary>
    [Serializable]
    public class Material
    {
        public string Name { get; set; }
    }
}
