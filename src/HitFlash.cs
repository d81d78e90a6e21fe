/*
 * Flashes a character's sprites for flashDuration whenever its Health drops. Awake caches each
 * renderer's color and shared materials, then uses the assigned flash material or builds one from
 * a shader. If neither exists, the flash falls back to tinting the sprites with flashColor.
 * HandleHealthChanged compares the new value with previousHealth and starts a coroutine that swaps
 * every material slot to the flash material, then restores the cached materials and colors.
 */
using System.Collections;
using UnityEngine;

public class HitFlash : MonoBehaviour
{
    [Header("References")]
    [SerializeField] private Health health;
    [SerializeField] private SpriteRenderer[] spriteRenderers;

    [Header("Flash")]
    [SerializeField] private Material flashMaterial;
    [SerializeField] private Color flashColor = Color.white;
    [SerializeField] private float flashDuration = 0.08f;

    private Color[] originalColors;
    private Material[][] originalMaterials;
    private Coroutine flashRoutine;
    private int previousHealth;
    private bool ownsFlashMaterial;

    private void Reset()
    {
        health = GetComponent<Health>();
        spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
    }

    private void Awake()
    {
        if (health == null)
        {
            health = GetComponent<Health>();
        }

        if (spriteRenderers == null || spriteRenderers.Length == 0)
        {
            spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
        }

        // Originals are captured once here, so material or color changes made to the renderers
        // later are overwritten when a flash ends.
        CacheOriginalColors();
        CacheOriginalMaterials();
        EnsureFlashMaterial();

        if (health != null)
        {
            previousHealth = health.CurrentHealth;
        }
    }

    private void OnEnable()
    {
        if (health == null)
        {
            return;
        }

        previousHealth = health.CurrentHealth;
        // Health is already resolved in Awake by this point. OnDisable removes the handler and
        // undoes any flash in progress.
        health.OnHealthChanged += HandleHealthChanged;
    }

    private void Start()
    {
        if (health != null)
        {
            // Read again in Start because Health sets its value in its own Awake, which may run
            // after this one. All Awake calls finish before any Start.
            previousHealth = health.CurrentHealth;
        }
    }

    private void OnDisable()
    {
        if (health != null)
        {
            health.OnHealthChanged -= HandleHealthChanged;
        }

        if (flashRoutine != null)
        {
            StopCoroutine(flashRoutine);
            flashRoutine = null;
        }

        FlashOff();
    }

    private void OnDestroy()
    {
        // Only the material made at runtime is destroyed; an assigned one is a project asset.
        if (ownsFlashMaterial)
        {
            Destroy(flashMaterial);
        }
    }

    private void HandleHealthChanged(int currentHealth, int maxHealth)
    {
        // Damage is seen only when the value falls below the last one seen. Equal or higher
        // values, such as a heal or revive, only update previousHealth.
        bool tookDamage = currentHealth < previousHealth;
        previousHealth = currentHealth;

        if (!tookDamage)
        {
            return;
        }

        if (spriteRenderers == null || spriteRenderers.Length == 0)
        {
            return;
        }

        if (flashRoutine != null)
        {
            // A running flash is stopped and restarted, so rapid hits extend the flash instead of
            // stacking. Restoring still uses the cached originals.
            StopCoroutine(flashRoutine);
        }

        flashRoutine = StartCoroutine(FlashRoutine());
    }

    private IEnumerator FlashRoutine()
    {
        FlashOn();
        yield return new WaitForSeconds(flashDuration);
        FlashOff();

        // Cleared so that OnDisable and the next hit don't try to stop a routine that has already
        // finished.
        flashRoutine = null;
    }

    private void CacheOriginalColors()
    {
        if (spriteRenderers == null)
        {
            originalColors = null;
            return;
        }

        originalColors = new Color[spriteRenderers.Length];

        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            originalColors[i] = spriteRenderers[i] != null
                ? spriteRenderers[i].color
                : Color.white;
        }
    }

    private void SetColor(Color color)
    {
        foreach (SpriteRenderer sr in spriteRenderers)
        {
            if (sr == null)
            {
                continue;
            }

            sr.color = color;
        }
    }

    private void CacheOriginalMaterials()
    {
        if (spriteRenderers == null)
        {
            originalMaterials = null;
            return;
        }

        originalMaterials = new Material[spriteRenderers.Length][];

        for (int i = 0; i < spriteRenderers.Length; i++)
        {
            originalMaterials[i] = spriteRenderers[i] != null
                ? spriteRenderers[i].sharedMaterials
                : null;
        }
    }

    private void EnsureFlashMaterial()
    {
        if (flashMaterial != null)
        {
            return;
        }

        // Runs only when no material is assigned. A material built here is marked as owned so that
        // OnDestroy frees it.
        Shader flashShader = Shader.Find("FallenEnemy/SpriteWhiteFlash");
        if (flashShader == null)
        {
            Debug.LogWarning("HitFlash: shader FallenEnemy/SpriteWhiteFlash не найден. Использую запасной color flash.");
            return;
        }

        flashMaterial = new Material(flashShader)
        {
            color = flashColor
        };
        ownsFlashMaterial = true;
    }

    private void FlashOn()
    {
        if (flashMaterial == null)
        {
            // Fallback when no flash material exists: only the renderer colors change, and
            // FlashOff restores them.
            SetColor(flashColor);
            return;
        }

        foreach (SpriteRenderer sr in spriteRenderers)
        {
            if (sr == null)
            {
                continue;
            }

            Material[] sharedMaterials = sr.sharedMaterials;
            Material[] flashMaterials = new Material[sharedMaterials.Length];

            for (int i = 0; i < flashMaterials.Length; i++)
            {
                // Every slot gets the same flash material, so the renderer keeps its slot count.
                flashMaterials[i] = flashMaterial;
            }

            sr.sharedMaterials = flashMaterials;
        }
    }

    private void FlashOff()
    {
        RestoreOriginalMaterials();
        RestoreOriginalColors();
    }

    private void RestoreOriginalMaterials()
    {
        if (spriteRenderers == null || originalMaterials == null)
        {
            return;
        }

        // Only indices present in both arrays are restored. Null renderers and renderers that had
        // no cached materials are skipped.
        int count = Mathf.Min(spriteRenderers.Length, originalMaterials.Length);

        for (int i = 0; i < count; i++)
        {
            if (spriteRenderers[i] == null || originalMaterials[i] == null)
            {
                continue;
            }

            spriteRenderers[i].sharedMaterials = originalMaterials[i];
        }
    }

    private void RestoreOriginalColors()
    {
        if (spriteRenderers == null || originalColors == null)
        {
            return;
        }

        int count = Mathf.Min(spriteRenderers.Length, originalColors.Length);

        for (int i = 0; i < count; i++)
        {
            if (spriteRenderers[i] == null)
            {
                continue;
            }

            spriteRenderers[i].color = originalColors[i];
        }
    }
}
