/*
 * Holds a static table of named integer game parameters, null until assigned.
 */
using System.Collections.Generic;

//Game parameters
class Params
{
    internal static Dictionary<string, int> Values = null;
}
