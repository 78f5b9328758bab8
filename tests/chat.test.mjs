import { test, after } from 'node:test';
import assert from 'node:assert';
import { spawn } from 'node:child_process';
import { setTimeout as sleep } from 'node:timers/promises';
import { mongod } from '../stubs/mongod.mjs';

const host = spawn('dotnet', ['run', '--no-build'], { detached: true });
let out = '';
host.stdout.on('data', d => out += d);
after(() => { process.kill(-host.pid); return mongod.stop(); });

async function call(path, cookie = '') {
    for (let i = 0; i < 60; i++) {
        const mark = out.length;
        if (await fetch('http://localhost:5000/' + path, { headers: { cookie } }).catch(() => sleep(500))) {
            await sleep(50);
            return out.slice(mark);
        }
    }
    throw new Error('no host');
}

test('Connect lists a signed-in user only', async () => {
    assert.equal(await call('c1/Connect/u1/Ann', '.ASPXAUTH=1'), 'c1 <- onConnected(Success, c1, Ann, u1)\n');
    assert.equal(await call('c2/Connect/u2/Bob'), 'c2 <- onConnected(Fail, , , )\n');
});

test('SendMessage stores it as last message, sends it to both or to the sender', async () => {
    const db = mongod.getStorage();
    await db.insertOne('WebsiteMVC', 'ChatSession', { SessionId: 's1' });
    await call('c3/Connect/u3/Cy', '.ASPXAUTH=1');
    assert.equal(await call('c1/SendMessage/%20Hi%20Cy%20/u3/s1'), 'c3 <- ReceiveMessage(Hi Cy, u1, s1)\nc1 <- OwnMessage(Hi Cy, s1)\n');
    const [session] = await db.findAll('WebsiteMVC', 'ChatSession');
    assert.deepEqual(session.lastMessage, (await db.findAll('WebsiteMVC', 'Message'))[0]);
    await call('c3/disconnect');
    assert.equal(await call('c1/SendMessage/Again/u3/s1'), 'c1 <- OwnMessage(Again, s1)\n');
});

test('Message reaches every connected connection', async () => {
    assert.deepEqual((await call('c1/Message/Ann/hi')).split('\n').sort(), ['', 'c1 <- message(Ann, hi)', 'c2 <- message(Ann, hi)']);
});
