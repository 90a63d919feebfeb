/*
 * Empty component that SceneManager adds to its GameObject and keeps enabled.
 */
using UnityEngine;

public class ErrorMessages : MonoBehaviour
{
}
