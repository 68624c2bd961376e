/*
 * Each frame, moves a river AudioSource to the point on a polyline of transforms nearest the
 * player, so the sound comes from the closest stretch of river. Start finds the player through
 * PlayerControl, which replaces the inspector value. GetClosestPointOnPath checks each pair of
 * neighbouring points with a clamped projection and keeps the nearest result.
 */
using UnityEngine;

public class SplineRiverSound : MonoBehaviour
{
    [Header("Settings")]
    
    [SerializeField] private Transform player; // Ваш персонаж
    [SerializeField] private Transform[] riverPath; // Массив точек вашего сплайна/пути (можно использовать только точки вдоль русла)
    [SerializeField] private AudioSource riverSource; // Источник реки

    void Start()
    {
        player = FindAnyObjectByType<PlayerControl>().transform;
    }

    void Update()
    {
        // Находим ближайшую точку на пути реки к игроку
        Vector3 closestPoint = GetClosestPointOnPath(player.position);

        // Перемещаем источник звука
        riverSource.transform.position = closestPoint;
    }

    Vector3 GetClosestPointOnPath(Vector3 targetPos)
    {
        // The search starts from the first point, so the path needs at least one entry; with
        // exactly one, the loop is skipped and that point is returned.
        Vector3 closestPoint = riverPath[0].position;
        float minDistance = Vector3.Distance(targetPos, closestPoint);

        // Проходим по всем сегментам маршрута
        for (int i = 0; i < riverPath.Length - 1; i++)
        {
            Vector3 p1 = riverPath[i].position;
            Vector3 p2 = riverPath[i + 1].position;

            Vector3 pointOnLine = GetClosestPointOnSegment(p1, p2, targetPos);
            float dist = Vector3.Distance(targetPos, pointOnLine);

            if (dist < minDistance)
            {
                minDistance = dist;
                closestPoint = pointOnLine;
            }
        }

        return closestPoint;
    }

    Vector3 GetClosestPointOnSegment(Vector3 a, Vector3 b, Vector3 p)
    {
        Vector3 ap = p - a;
        Vector3 ab = b - a;

        float ab2 = ab.sqrMagnitude;
        float ap_ab = Vector3.Dot(ap, ab);
        // t is the projection of p onto ab as a fraction of its length. Example: a=(0,0,0),
        // b=(10,0,0), p=(3,5,0) gives t=0.3 and the point (3,0,0).
        float t = ap_ab / ab2;

        // Ограничиваем t между 0 и 1, чтобы точка не уходила за концы линии
        if (t < 0.0f) return a;
        if (t > 1.0f) return b;

        return a + ab * t;
    }

    // Визуализация в редакторе
    void OnDrawGizmos()
    {
        if (riverPath == null || riverPath.Length < 2) return;

        Gizmos.color = Color.cyan;
        for (int i = 0; i < riverPath.Length - 1; i++)
        {
            // Null entries are skipped here, but GetClosestPointOnPath reads every entry.
            if (riverPath[i] != null && riverPath[i + 1] != null)
            {
                Gizmos.DrawLine(riverPath[i].position, riverPath[i + 1].position);
            }
        }

        if (Application.isPlaying)
        {
            Gizmos.color = Color.blue;
            // The source marker is drawn only in play mode, when Update has placed the source.
            Gizmos.DrawWireSphere(riverSource.transform.position, 0.5f);
        }
    }
}
