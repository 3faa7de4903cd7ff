/*
 * Declares a MonoBehaviour component that defines no fields or messages.
 */
using UnityEngine;

public class VideoManager : MonoBehaviour {
}
