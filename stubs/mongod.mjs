// Stand-in for the MongoDB server: CongoServer, an in-memory MongoDB wire-protocol server, on port 27017.
import { CongoServer } from '@push.rocks/smartmongo/dist_ts/congodb/index.js';

export const mongod = new CongoServer({ port: 27017 });
await mongod.start();
