/*
 * Pairs a DOP8 shape with a terrain kind, and converts that kind to Cell.Type by reusing its
 * numeric value unchanged.
 */
using UnityEngine;

public class Splotch {
    public enum Type {
        Base  = 0,
        Grass = 32768,
        Water = 65536,
        Edge  = 98304
    }

    public DOP8 dop;
    public Type type;

    public Cell.Type ToCellType()
    {
        return (Cell.Type)type;
    }
}
