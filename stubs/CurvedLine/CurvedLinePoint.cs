// Stands in for the curved-line package's point marker: a component on each point of the line, no members.
using UnityEngine;

public class CurvedLinePoint : MonoBehaviour
{
}
