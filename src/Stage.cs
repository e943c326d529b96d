using System.Collections.Generic;
using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;
using System.Linq;

// tilePrefab : 타일 프리팹
// boardWidth : 보드의 가로(x축) 길이
// boardHeight : 보드의 세로(y축) 길이
// fallCycle : 블록이 떨어지는 주기 (초 단위)
// moveAmount : 블록이 한 번에 이동하는 거리
// nextTile : 다음 타일 (0~6, -1은 무작위 생성)
// backgroundNode : 배경 타일 노드
// boardNode : 보드 타일 노드
// tetrominoNode : 떨어지는 타일 노드
// tileInfo : 4x10 타일 정보 (타일 있음 : 1, 없음 : -1)

public class Stage : Agent
{
    /// <summary>
    /// Tile names, observations and garbage rows all treat column indices as 0..boardWidth-1.
    /// tileInfo rows always have 10 entries, so observed board rows are sized for widths up to 10.
    /// </summary>
    [Header("Setting")]
    [Range(4, 40)] public int boardWidth = 10;
    [Range(5, 20)] public int boardHeight = 20;
    
    public float fallCycle = 1.0f;
    public float moveAmount = 1.0f;

    [Header("Source")]
    public GameObject tilePrefab;
    public Transform backgroundNode;
    public Transform boardNode;
    public Transform tetrominoNode;
    public Transform previewNode;

    [Header("Tile")]
    public int nextTile = -1;
    public List<List<int>> tileInfo = new List<List<int>>();

    [Header("PlayerSetting")]
    public int playerIdx;
    public bool gameOver;
    public float offset_x;
    public float offset_y;
    /// <summary>
    /// CreatePreview fills nowTile with the previewed piece, and CreateTetromino then copies it
    /// into nextTile. So nextTile is the piece that is falling and nowTile is the one that comes
    /// next.
    /// </summary>
    public int nowTile;
    public int rotation;
    
    [Header("Info")]
    public Stage enemy;
    /// <summary>
    /// Counts rows cleared since EnvController last read it. EnvController sets it back to zero
    /// after sending garbage.
    /// </summary>
    public int isCleared;
    /// <summary>
    /// X offset in world units that keeps the two boards apart. Player 0 sits at 0 and player 1 at
    /// 14.
    /// </summary>
    public int distance;
    /// <summary>
    /// Index of the highest row holding a tile, or -1 for an empty board. CheckBoardRows sets it
    /// after each lock, incoming garbage raises it, and EnvController resets it.
    /// </summary>
    public int tileHeight = -1;

    private int halfWidth;
    private int halfHeight;
    private float nextFallTime;
    private float m_currentTime = 0f;
    private const int STAY = 0;
    private const int LEFT = 1;
    private const int RIGHT = 2;
    private const int DOWN = 3;
    private const int SPACE = 4;
    private const int ROTATE = 5;

    /// <summary>
    /// Seconds of fixed time between decisions when no trainer is connected.
    /// </summary>
    private float DecisionWaitingTime = 0.02f;
    
    // 초기화
    public override void Initialize()
    {
        distance = playerIdx * 14;
        // For the default width of 10 this is 5, so world x from distance-5 to distance+4 maps to
        // columns 0..9.
        halfWidth = Mathf.RoundToInt(boardWidth * 0.5f); // 보드 가로 길이의 1/2
        halfHeight = Mathf.RoundToInt(boardHeight * 0.5f); // 보드 세로 길이의 1/2

        nextFallTime = Time.time + fallCycle;
        // ResetScene must run after halfWidth, halfHeight and distance are set, because the
        // background and spawn positions use them.
        ResetScene();
        Academy.Instance.AgentPreStep += WaitTimeInference;

        List<int> defaultInfo = new List<int>{
            -1,-1,-1,-1,-1,-1,-1,-1,-1,-1
        };
        // Four board rows of ten cells give a fixed-size board observation.
        for (int i = 0; i < 4; ++i) {
            tileInfo.Add(defaultInfo);
        }
    }

    // 학습에 필요한 정보 수집
    public override void CollectObservations(VectorSensor sensor)
    {
        // Each side adds six scalars plus the 40 tileInfo cells, 46 values in all. With the
        // rival's half that makes 92, so the behavior's observation size must match.
        sensor.AddObservation((int)tetrominoNode.transform.position.x - distance);
        sensor.AddObservation((int)tetrominoNode.transform.position.y);
        sensor.AddObservation(nowTile); // 블럭 종류
        sensor.AddObservation(nextTile);
        sensor.AddObservation(rotation);
        sensor.AddObservation(tileHeight);
        foreach (int item in tileInfo.SelectMany(x => x).ToList())
        {
            sensor.AddObservation(item);
        }

        sensor.AddObservation((int)enemy.tetrominoNode.transform.position.x - enemy.distance);
        sensor.AddObservation((int)enemy.tetrominoNode.transform.position.y);
        sensor.AddObservation(enemy.nowTile); // 블럭 종류
        sensor.AddObservation(enemy.nextTile);
        sensor.AddObservation(enemy.rotation);
        sensor.AddObservation(enemy.tileHeight);
        foreach (int item in enemy.tileInfo.SelectMany(x => x).ToList())
        {
            sensor.AddObservation(item);
        }
    }

    public List<int> GetInfo() {
        List<int> info = new List<int>();
        info.Add(nextTile);
        info.Add(nowTile);
        return info;
    }

    // 행동결과를 받아 에이전트의 행동을 제어
    // actionBuffers : 행동 제어 데이터
    public override void OnActionReceived(ActionBuffers actionBuffers)
    {
        // Action branch 0 takes values 0..5, matching STAY to ROTATE.
        ActionSegment<int> act = actionBuffers.DiscreteActions;
        int decision = act[0];
        Vector3 dir = Vector3.zero;
        bool isRotate = false;
        
        switch (decision) {
            case STAY:
                break;
            case LEFT:
                dir.x = -moveAmount;
                break;
            case RIGHT:
                dir.x = moveAmount;
                break;
            case DOWN:
                dir.y = -moveAmount;
                break;
            case SPACE:
                // Hard drop: the piece keeps falling one row at a time. The last, failing call
                // locks it and spawns the next piece.
                while (MoveTetromino(Vector3.down, false)) {}
                break;
            case ROTATE:
                isRotate = true;
                break;
        }

        if (dir != Vector3.zero || isRotate)
        {
            MoveTetromino(dir, isRotate);
        }
    }

    private void Update()
    {
        // 일정 주기마다 테트로미노를 한 칸 떨어뜨림
        Vector3 dir = Vector3.zero;
        bool isRotate = false;

        // Gravity runs on frame time, apart from agent decisions. With fallCycle 1.0 the piece
        // drops one row per second.
        if (Time.time > nextFallTime) {
            nextFallTime = Time.time + fallCycle;
            dir.y = -1;
            isRotate = false;
        }

        if (dir != Vector3.zero || isRotate)
        {
            MoveTetromino(dir, isRotate);
        }
    }

    // 테트로미노 이동
    // moveDir : 테트로미노의 이동 방향
    // isRotate : 회전을 수행하는지 선택하는 변수
    bool MoveTetromino(Vector3 moveDir, bool isRotate)
    {
        // 현 위치를 기억
        Vector3 oldPos = tetrominoNode.transform.position;
        Quaternion oldRot = tetrominoNode.transform.rotation;

        // 이동
        tetrominoNode.transform.position += moveDir;

        // 회전
        if (isRotate)
        {
            tetrominoNode.transform.rotation *= Quaternion.Euler(
                new Vector3(0.0f, 0.0f, 90.0f)
            );
            // Kept in 0..3 to match the quarter-turns of the piece's transform.
            rotation++;
            if (rotation >= 4) {
                rotation = 0;
            }
        }

        // 벽에 닿거나 바닥에 닿아서 더 이상 이동할 수 없는 경우
        if (!CanMoveTo(tetrominoNode))
        {
            // 원래 포지션으로 복원
            tetrominoNode.transform.position = oldPos;
            tetrominoNode.transform.rotation = oldRot;
            if (isRotate) rotation = (rotation + 3) % 4;
            
            // 블록이 놓인 경우
            if ((int)moveDir.y == -1 && (int)moveDir.x == 0 && !isRotate) {
                AddToBoard(tetrominoNode);
                CheckBoardRows();
                CreateTetromino();
                // 새로 생성한 테트로미노가 이동할 수 없으면 게임 오버
                if (!CanMoveTo(tetrominoNode)) {
                    gameOver = true;
                }
            }
            return false;
        }
        return true;
    }

    // 테트로미노를 구성하고 있는 타일을 보드로 옮김
    // root : 확인할 타일
    void AddToBoard(Transform root)
    {
        // Each block is reparented, which empties root, so the loop always takes child 0.
        while (root.childCount > 0)
        {
            Transform block = root.GetChild(0);

            // 블록 회전의 기준 축이 0.5단위를 포함하여 반올림해야 함
            int x = Mathf.RoundToInt(
                block.transform.position.x + halfWidth
            ) - distance;
            int y = Mathf.RoundToInt(
                block.transform.position.y + halfHeight - 1
            );

            // 블록을 부모인 Tetromino에서 분리하여
            // 보드 노드를 새롭게 부모로 설정
            if (boardNode.Find(y.ToString()) != null)
            {
                block.parent = boardNode.Find(y.ToString());
                block.name = x.ToString();
            }
            else {
                gameOver = true;
                return;
            }
        }
    }

    public void CreateBlocks(int cnt) {
        // The shifted stack must fit. With height 20, tileHeight 17 and cnt 3, the top would reach
        // row 20, which does not exist, so the player loses.
        if (tileHeight + cnt >= boardHeight) {
            gameOver = true;
            return;
        }
        // 구멍 임의 생성
        
        for (int i = tileHeight; i >= 0; i--) {
            Transform fromNode = boardNode.Find(i.ToString());
            Transform toNode = boardNode.Find((i+cnt).ToString());
            while (fromNode.childCount > 0) {
                Transform child = fromNode.GetChild(0);
                child.parent = toNode;
                child.transform.position += new Vector3(0, cnt);
            }
            fromNode.DetachChildren();
        }
        tileHeight += cnt;
        // One random hole column is shared by every garbage row added in this call.
        int emptyCol = Random.Range(0, boardWidth);
        for (int j = 0; j < cnt; j++) {
            Transform line = boardNode.Find(j.ToString());
            for (int i = -halfWidth; i < halfWidth; i++) {
                if (i + halfWidth != emptyCol) {
                    GameObject newTile = Instantiate(tilePrefab);
                    newTile.name = (i+halfWidth).ToString();
                
                    newTile.transform.parent = line;
                    // Row nodes sit at world x 0, so the board offset is added to the local x.
                    newTile.transform.localPosition = new Vector3(i+distance, 0);

                    Tile tile = newTile.GetComponent<Tile>();
                    tile.color = new Color32(70, 70, 70, 255);
                    tile.sortingOrder = 1;
                }
            }
        }
        // A falling piece that the lifted stack now overlaps is lifted with it.
        if (!MoveTetromino(Vector3.zero, false)) {
            tetrominoNode.transform.position += new Vector3(0, cnt);
        }
    }
    // 보드 가로 줄이 모두 채워졌는지 확인
    void CheckBoardRows()
    {
        // 삭제할 행을 체크
        foreach (Transform row in boardNode)
        {
            // A row is full when its tile count equals the width. Tile names are unique within a
            // row, so duplicates cannot inflate this count.
            if (row.childCount == boardWidth)
            {
                // 연결된 자식들을 모두 삭제
                foreach (Transform child in row)
                {
                    Destroy(child.gameObject);
                }
                // 연결 해제
                row.DetachChildren();
                isCleared++;
            }
        }

        // 행을 삭제한 경우에 타일이 채워진 줄을 모두 한 줄씩 아래로 이동
        if (isCleared > 0)
        {
            // Rows go from the bottom up, so each row drops past all the empty rows beneath it.
            // Rows below are already packed when a row is handled.
            for (int i = 1; i < boardNode.childCount; i++)
            {
                Transform nowTransform = boardNode.Find(i.ToString());
                // 현재 타일이 있는 행에 대하여
                if (nowTransform.childCount != 0)
                {
                    // 떨어져야 될 칸을 카운트 변수로 체크
                    int cnt = 0;
                    // Counts every empty row below row i, not only the ones right under it. For
                    // example, if rows 0 and 2 were cleared, a tile in row 3 falls 2 rows to row
                    // 1.
                    for (int j = i - 1; j >= 0; j--)
                    {
                        // 한 칸씩 비교
                        if (boardNode.Find(j.ToString()).childCount == 0)
                        {
                            cnt++;
                        }
                    }
                    if (cnt > 0)
                    {
                        // 이동해야 할 트랜스폼 변수
                        Transform moveTransform = boardNode.Find((i - cnt).ToString());
                        while (nowTransform.childCount > 0)
                        {
                            Transform child = nowTransform.GetChild(0);
                            child.parent = moveTransform;
                            child.transform.position += new Vector3(0, -cnt);
                        }
                        //연결 해제
                        nowTransform.DetachChildren();
                    }
                }
                
            }
        }

        int resultCnt = 0;
        tileHeight = -1;
        foreach (Transform row in boardNode) {
            if(row.childCount != 0) {
                
                 // tileHeight is found again from the rows, so a clear that lowers the stack
                 // lowers it too.
                 if(tileHeight < int.Parse(row.gameObject.name))   
                    tileHeight = int.Parse(row.gameObject.name);
                
                if (resultCnt < 4) {
                    // Empty cells are -1, as in the initial rows. This rebuild skips empty rows,
                    // so it covers up to the first four non-empty rows in the board's child order.
                    List<int> result = Enumerable.Repeat(-1, 10).ToList();
                    foreach (Transform tile in row) {
                        // The tile name is its column, 0..boardWidth-1, and it indexes this
                        // 10-entry list.
                        result[int.Parse(tile.gameObject.name)] = 1;
                    }
                    tileInfo[resultCnt] = result;
                    resultCnt++;
                }
                
            }
        }
        // Entries left over from rows that no longer hold tiles show empty again.
        for (int i = resultCnt; i < 4; i++) {
            tileInfo[i] = Enumerable.Repeat(-1, 10).ToList();
        }
    }

    // 새 위치로 이동할 수 있는지 확인
    bool CanMoveTo(Transform root)
    {
        for (int i = 0; i < root.childCount; i++)
        {
            Transform block = root.GetChild(i);

            int x = Mathf.RoundToInt(
                block.transform.position.x + halfWidth 
            ) - distance;
            int y = Mathf.RoundToInt(
                block.transform.position.y + halfHeight - 1
            );
            
            // 타일이 벽과 충돌할 경우
            if (x < 0 || x > boardWidth-1) {
                return false;
            }
            if (y < 0) {
                return false;
            }

            Transform row = boardNode.Find(y.ToString());
            
            // 타일이 다른 타일과 충돌
            if (row != null)
            {
                if (row.Find(x.ToString()) != null) {
                    return false;
                }
            }
        }

        return true;
    }

    // 타일 생성
    // parent : 타일의 부모가 될 트랜스폼 변수
    // position : 타일 생성 위치
    // color : 타일 색상
    Tile CreateTile(Transform parent, Vector2 position, Color color, int order = 1)
    {
        // 타일을 생성
        GameObject newTile = Instantiate(tilePrefab);

        // 타일의 부모 설정
        if (parent != null)
        {
            newTile.transform.parent = parent;
        }
        // Local position, so tiles follow their parent node's offset and rotation.
        newTile.transform.localPosition = position;

        // 타일의 색상과 정렬 순서를 설정
        Tile tile = newTile.GetComponent<Tile>();
        tile.color = color;
        tile.sortingOrder = order;

        return tile;
    }

    // 배경 타일 생성
    void CreateBackground()
    {
        Color bgColor = Color.gray;
        bgColor.a = 0.5f;
        // 배경 타일
        for (int x = -halfWidth; x < halfWidth; x++)
        {
            // Covers world y from halfHeight down to -halfHeight+1, which is the same range as
            // rows 19..0 for height 20.
            for (int y = halfHeight; y > -halfHeight; y--)
            {
                CreateTile(backgroundNode,
                    new Vector2(x + distance, y),
                    bgColor, 0);
            }
        }

        // Walls and floor are drawn opaque, one cell outside the playable area.
        bgColor.a = 1.0f;
        // 좌우 벽
        for (int y = halfHeight; y > -halfHeight; y--)
        {
            CreateTile(backgroundNode,
                new Vector2(-halfWidth-1 + distance, y),
                bgColor, 0);
            CreateTile(backgroundNode,
                new Vector2(halfWidth+distance, y),
                bgColor, 0);
        }
        // 바닥
        for (int x = -halfWidth-1; x <= halfWidth; x++)
        {
            CreateTile(backgroundNode,
                new Vector2(x+distance, -halfHeight),
                bgColor, 0);
        }
    }

    // 철거 공사
    public void ResetScene()
    {
        nextTile = -1;
        rotation = 0;

        // Destroy is deferred, so old tiles stay in the hierarchy until the end of the frame. The
        // old piece and rows are detached at once, so that moves and Find see only the new ones.
        foreach (Transform tile in previewNode) {
            Destroy(tile.gameObject);
        }

        // 테트로미노 지우기
        foreach (Transform tile in tetrominoNode) {
            Destroy(tile.gameObject);
        }
        tetrominoNode.DetachChildren();
        // 배경 지우기
        foreach (Transform tile in backgroundNode)
        {
            Destroy(tile.gameObject);
        }
        // 보드 지우기
        foreach (Transform tile in boardNode)
        {
            Destroy(tile.gameObject);
        }
        boardNode.DetachChildren();
        // The board is empty, so every observed row is too.
        for (int i = 0; i < tileInfo.Count; i++) {
            tileInfo[i] = Enumerable.Repeat(-1, 10).ToList();
        }

        // 배경 생성
        CreateBackground();

        // 보드 생성
        for (int i = 0; i < boardHeight; i++)
        {
            // Rows are named by index from the bottom. The first row made is named boardHeight-1
            // and placed at y = halfHeight, which matches the y conversion in CanMoveTo and
            // AddToBoard.
            GameObject row = new GameObject((boardHeight - i - 1).ToString());
            row.transform.position = new Vector3(0.0f, halfHeight - i, 0);
            row.transform.parent = boardNode;
        }

        // 첫 뭉텅이 생성
        CreateTetromino();
    }

    public override void OnEpisodeBegin()
    {
        ResetScene();
    }

    // 정책 결정 시에 사용하는 함수(Policy 컴포넌트에 의해 호출됨)
    // 시뮬레이션 상에서 학습용 에이전트를 키보드로 조종
    public override void Heuristic(in ActionBuffers actionsOut)
    {
        ActionSegment<int> actions =  actionsOut.DiscreteActions;
        // Only keys pressed during the current decision are read. When several are held, the first
        // match in this order wins. With no key pressed, the action keeps its default of 0 (STAY).
        switch (playerIdx) {
            case 0:
                if (Input.GetKey(KeyCode.A)) {
                    actions[0] = LEFT;
                    return;
                }
                if (Input.GetKey(KeyCode.D)) {
                    actions[0] = RIGHT;
                    return;
                }
                if (Input.GetKey(KeyCode.S)) {
                    actions[0] = DOWN;
                    return;
                }
                if (Input.GetKey(KeyCode.Space)) {
                    actions[0] = SPACE;
                    return;
                }
                if (Input.GetKey(KeyCode.W)) {
                    actions[0] = ROTATE;
                    return;
                }
                break;
            case 1:
                if (Input.GetKey(KeyCode.LeftArrow)) {
                    actions[0] = LEFT;
                    return;
                }
                if (Input.GetKey(KeyCode.RightArrow)) {
                    actions[0] = RIGHT;
                    return;
                }
                if (Input.GetKey(KeyCode.DownArrow)) {
                    actions[0] = DOWN;
                    return;
                }
                if (Input.GetKey(KeyCode.Slash)) {
                    actions[0] = SPACE;
                    return;
                }
                if (Input.GetKey(KeyCode.UpArrow)) {
                    actions[0] = ROTATE;
                    return;
                }
                break;
        }
    }

    public void WaitTimeInference(int action)
    {
        // With a trainer connected, a decision is requested on every academy step. Otherwise
        // requests are spaced by DecisionWaitingTime. At 0.02 s with a 0.02 s fixed step, that is
        // about every other step.
        if (Academy.Instance.IsCommunicatorOn)
        {
            RequestDecision();
        }
        else
        {
            if (m_currentTime >= DecisionWaitingTime)
            {
                m_currentTime = 0f;
                RequestDecision();
            }
            else
            {
                m_currentTime += Time.fixedDeltaTime;
            }
        }
    }

    void CreatePreview() {
        foreach (Transform tile in previewNode) {
            Destroy(tile.gameObject);
        }
        previewNode.DetachChildren();
        
        // This piece is what CreateTetromino spawns next time, through nextTile = nowTile.
        nowTile = Random.Range(0, 7);
        Color32 color = Color.white;
        // Placed 23 rows below the board's top edge, under the playfield.
        previewNode.position = new Vector2(distance, halfHeight-23);
        switch(nowTile)
        {
            case 0:
                // I 테트로미노 (하늘색)
                color = new Color32(115, 251, 253, 255);
                CreateTile(previewNode, new Vector2(-2.0f, 0.0f), color);
                CreateTile(previewNode, new Vector2(-1.0f, 0.0f), color);
                CreateTile(previewNode, new Vector2( 0.0f, 0.0f), color);
                CreateTile(previewNode, new Vector2( 1.0f, 0.0f), color);
                break;
            case 1:
                // J 테트로미노 (파랑)
                color = new Color32(0, 33, 245, 255);
                CreateTile(previewNode, new Vector2(-1.0f, 0.0f), color);
                CreateTile(previewNode, new Vector2( 0.0f, 0.0f), color);
                CreateTile(previewNode, new Vector2( 1.0f, 0.0f), color);
                CreateTile(previewNode, new Vector2(-1.0f, 1.0f), color);
                break;
            case 2:
                // L 테트로미노 (주황)
                color = new Color32(243, 168, 59, 255);
                CreateTile(previewNode, new Vector2(-1.0f, 0.0f), color);
                CreateTile(previewNode, new Vector2( 0.0f, 0.0f), color);
                CreateTile(previewNode, new Vector2( 1.0f, 0.0f), color);
                CreateTile(previewNode, new Vector2( 1.0f, 1.0f), color);
                break;
            case 3:
                // O 테트로미노 (노랑)
                color = new Color32(255, 253, 84, 255);
                CreateTile(previewNode, new Vector2( 0.0f, 0.0f), color);
                CreateTile(previewNode, new Vector2( 1.0f, 0.0f), color);
                CreateTile(previewNode, new Vector2( 0.0f, 1.0f), color);
                CreateTile(previewNode, new Vector2( 1.0f, 1.0f), color);
                break;
            case 4:
                // S 테트로미노 (초록)
                color = new Color32(117, 250, 76, 255);
                CreateTile(previewNode, new Vector2(-1.0f, -1.0f), color);
                CreateTile(previewNode, new Vector2( 0.0f, -1.0f), color);
                CreateTile(previewNode, new Vector2( 0.0f,  0.0f), color);
                CreateTile(previewNode, new Vector2( 1.0f,  0.0f), color);
                break;
            case 5:
                // T 테트로미노 (보라)
                color = new Color32(155, 47, 246, 255);
                CreateTile(previewNode, new Vector2(-1.0f, 0.0f), color);
                CreateTile(previewNode, new Vector2( 0.0f, 0.0f), color);
                CreateTile(previewNode, new Vector2( 1.0f, 0.0f), color);
                CreateTile(previewNode, new Vector2( 0.0f, 1.0f), color);
                break;
            case 6:
                // Z 테트로미노 (빨강)
                color = new Color32(235, 51, 35, 255);
                CreateTile(previewNode, new Vector2(-1.0f, 1.0f), color);
                CreateTile(previewNode, new Vector2( 0.0f, 1.0f), color);
                CreateTile(previewNode, new Vector2( 0.0f, 0.0f), color);
                CreateTile(previewNode, new Vector2( 1.0f, 0.0f), color);
                break;
        }
    }

    void CreateTetromino()
    {
        // ResetScene sets nextTile to -1, so the first piece of a game is random.
        if (nextTile == -1) {
            nextTile = Random.Range(0, 7);
        }
        else {
            nextTile = nowTile;
        }

        // 새로운 테트로미노 생성
        Color32 color = Color.white;
        // Rotation is reset before the tiles are attached, so their local offsets stay
        // axis-aligned. The observed rotation count starts again from 0.
        tetrominoNode.rotation = Quaternion.identity;
        rotation = 0;
        tetrominoNode.position = new Vector2(offset_x + distance, halfHeight + offset_y);
        switch (nextTile)
        {
            case 0:
                // I 테트로미노 (하늘색)
                color = new Color32(115, 251, 253, 255);
                CreateTile(tetrominoNode, new Vector2(-2.0f, 0.0f), color);
                CreateTile(tetrominoNode, new Vector2(-1.0f, 0.0f), color);
                CreateTile(tetrominoNode, new Vector2( 0.0f, 0.0f), color);
                CreateTile(tetrominoNode, new Vector2( 1.0f, 0.0f), color);
                break;
            case 1:
                // J 테트로미노 (파랑)
                color = new Color32(0, 33, 245, 255);
                CreateTile(tetrominoNode, new Vector2(-1.0f, 0.0f), color);
                CreateTile(tetrominoNode, new Vector2( 0.0f, 0.0f), color);
                CreateTile(tetrominoNode, new Vector2( 1.0f, 0.0f), color);
                CreateTile(tetrominoNode, new Vector2(-1.0f, 1.0f), color);
                break;
            case 2:
                // L 테트로미노 (주황)
                color = new Color32(243, 168, 59, 255);
                CreateTile(tetrominoNode, new Vector2(-1.0f, 0.0f), color);
                CreateTile(tetrominoNode, new Vector2( 0.0f, 0.0f), color);
                CreateTile(tetrominoNode, new Vector2( 1.0f, 0.0f), color);
                CreateTile(tetrominoNode, new Vector2( 1.0f, 1.0f), color);
                break;
            case 3:
                // O 테트로미노 (노랑)
                color = new Color32(255, 253, 84, 255);
                CreateTile(tetrominoNode, new Vector2( 0.0f, 0.0f), color);
                CreateTile(tetrominoNode, new Vector2( 1.0f, 0.0f), color);
                CreateTile(tetrominoNode, new Vector2( 0.0f, 1.0f), color);
                CreateTile(tetrominoNode, new Vector2( 1.0f, 1.0f), color);
                break;
            case 4:
                // S 테트로미노 (초록)
                color = new Color32(117, 250, 76, 255);
                CreateTile(tetrominoNode, new Vector2(-1.0f, -1.0f), color);
                CreateTile(tetrominoNode, new Vector2( 0.0f, -1.0f), color);
                CreateTile(tetrominoNode, new Vector2( 0.0f,  0.0f), color);
                CreateTile(tetrominoNode, new Vector2( 1.0f,  0.0f), color);
                break;
            case 5:
                // T 테트로미노 (보라)
                color = new Color32(155, 47, 246, 255);
                CreateTile(tetrominoNode, new Vector2(-1.0f, 0.0f), color);
                CreateTile(tetrominoNode, new Vector2( 0.0f, 0.0f), color);
                CreateTile(tetrominoNode, new Vector2( 1.0f, 0.0f), color);
                CreateTile(tetrominoNode, new Vector2( 0.0f, 1.0f), color);
                break;
            case 6:
                // Z 테트로미노 (빨강)
                color = new Color32(235, 51, 35, 255);
                CreateTile(tetrominoNode, new Vector2(-1.0f, 1.0f), color);
                CreateTile(tetrominoNode, new Vector2( 0.0f, 1.0f), color);
                CreateTile(tetrominoNode, new Vector2( 0.0f, 0.0f), color);
                CreateTile(tetrominoNode, new Vector2( 1.0f, 0.0f), color);
                break;
        }

        // Rolls the following piece only after this one is built, so nextTile and nowTile differ
        // by one spawn.
        CreatePreview();
    }
}
