/*
 * Mutable value pair exposing two public generic fields, first and second.
 */
using UnityEngine;

public struct Tuple<A, B>
{
    public A first;
    public B second;
}
