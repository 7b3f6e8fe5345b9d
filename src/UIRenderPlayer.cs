using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// This class renders a preview of the player.
/// </summary>
public class UIRenderPlayer : MonoBehaviour, IEventSystemHandler
{
    /// <summary>
    /// Reference to player prefab.
    /// </summary>
    [SerializeField]
    private Player m_playerPrefab;

    /// <summary>
    /// Reference to instantiated player.
    /// </summary>
    private Player m_player;

    /// <summary>
    /// Reference to camera prefab that will render player.
    /// </summary>
    [SerializeField]
    private Camera m_cameraPrefab;

    /// <summary>
    /// Reference to instantiated camera.
    /// </summary>
    private Camera m_camera;

    /// <summary>
    /// Reference to ui image where texture is applied to.
    /// </summary>
    [SerializeField]
    private RawImage m_image;

    /// <summary>
    /// Player position.
    /// </summary>
    [SerializeField]
    private Vector3 m_characterPos;

    /// <summary>
    /// Camera rotation when rendering player.
    /// </summary>
    [SerializeField]
    private Quaternion m_cameraRot;
    
    /// <summary>
    /// Camera position when rendering player.
    /// </summary>
    [SerializeField]
    private Vector3 m_cameraPos;

    /// <summary>
    /// Render texture created in memory.
    /// </summary>
    private RenderTexture m_texture;

    /// <summary>
    /// Floor object created in Load.
    /// </summary>
    private GameObject m_floor;

    /// <summary>
    /// Occurs when object is activated in Hierarchy.
    /// </summary>
    private void OnEnable() 
    {
        Load();
    }

    /// <summary>
    /// Occurs when object is deactivated in Hierarchy.
    /// </summary>
    private void OnDisable() 
    {       
        Unload();
    }

    /// <summary>
    /// Each call creates a new texture, camera, floor and player. Calls must be paired with Unload,
    /// or the earlier camera, player and texture lose their references.
    /// </summary>
    public void Load()
    {
        // Create new texture
        m_texture = new RenderTexture(1024, 1024, 24);
        m_texture.Create();
        m_image.texture = m_texture;

        // Create camera and setup it's texture
        m_camera = GameObject.Instantiate(m_cameraPrefab);
        m_camera.name = "CharacterPreviewCamera";
        // The camera draws into the texture shown by m_image, not to the screen.
        m_camera.targetTexture = m_texture;
                
        // Create floor
        GameObject floor = new GameObject();
        m_floor = floor;
        floor.transform.position = Vector3.zero;
        floor.AddComponent<BoxCollider>();
        BoxCollider boxColl = floor.GetComponent<BoxCollider>();
        // A flat 100 by 100 collider, 0.2 thick, centred at the origin.
        boxColl.size = new Vector3(100, 0.2f, 100);
        // NameToLayer returns -1 when no "Floor" layer is defined, and that is not a valid layer
        // to assign.
        floor.layer = LayerMask.NameToLayer("Floor");

        // Create player
        m_player = Utils.CreateFromPrefab(m_playerPrefab, "UIPlayer");
        // The player is positioned after creation, so m_characterPos overrides the prefab's own
        // position.
        m_player.transform.position = m_characterPos;

        // Look at player
        m_camera.transform.position = m_cameraPos;
        m_camera.transform.rotation = m_cameraRot;
    }

    public void Unload()
    {
        // Destroy camera and player
        if (m_camera != null)
        {
            GameObject.Destroy(m_camera.gameObject);
        }
        if (m_player != null)
        {
            GameObject.Destroy(m_player.gameObject);
        }
        if (m_floor != null)
        {
            GameObject.Destroy(m_floor);
        }

        // Release render texture
        if (m_texture != null)
        {
            // Release frees the GPU memory and Destroy removes the asset. Nulling the field makes
            // a repeated Unload skip this block.
            m_texture.Release();
            GameObject.Destroy(m_texture);
            m_texture = null;
        }
    }
}
